// Plain stand-in for the Facebook SDK: the result of a Graph API request.
namespace Facebook.Unity
{
	public interface IGraphResult : IResult
	{
	}
}
