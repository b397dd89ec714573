// Plain stand-in for the Facebook SDK: never logged in.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsLoggedIn
		{
			get { return false; }
		}

		/// <summary>Initialising succeeds at once; the game is never hidden.</summary>
		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		/// <summary>Every login ends without an error and without logging in, as when the user cancels.</summary>
		public static void LogInWithReadPermissions(List<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			if (callback != null)
			{
				callback(new Result(null));
			}
		}

		/// <summary>Without a login every Graph request fails.</summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			if (callback != null)
			{
				callback(new Result("Not logged in to Facebook"));
			}
		}
	}
}
