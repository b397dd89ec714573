// Plain stand-in for the Facebook SDK: the callback of an SDK request.
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
