// Plain stand-in for the Facebook SDK: never logged in, so there is no current access token.
namespace Facebook.Unity
{
	public class AccessToken
	{
		public static AccessToken CurrentAccessToken
		{
			get { return null; }
		}

		public string TokenString { get; private set; }
	}
}
