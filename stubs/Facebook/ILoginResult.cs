// Plain stand-in for the Facebook SDK: the result of a login.
namespace Facebook.Unity
{
	public interface ILoginResult : IResult
	{
	}
}
