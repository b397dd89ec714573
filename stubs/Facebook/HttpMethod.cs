// Plain stand-in for the Facebook SDK: the HTTP method of a Graph API request.
namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET
	}
}
