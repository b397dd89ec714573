// Stand-in for the Google Play Games sign-in service: never signed in, every sign-in fails.
using System;

namespace PlayGames
{
	/// <summary>
	/// The signed-in player, as the sign-in service reports it.
	/// </summary>
	public class PlayGamesPlayer
	{
		public string playerId;
	}

	public static class PlayGamesSignIn
	{
		/// <summary>
		/// Answers at once through onFailed.
		/// </summary>
		public static void Authenticate(Action<PlayGamesPlayer, string> onSignedIn, Action<string> onFailed)
		{
			if (onFailed != null)
			{
				onFailed("sign-in unavailable");
			}
		}
	}
}
