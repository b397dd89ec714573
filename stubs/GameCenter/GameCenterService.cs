// Stand-in for the iOS Game Center service: never authenticated.
using System;

namespace GameCenter
{
	public static class GameCenterService
	{
		/// <summary>
		/// Answers at once with false.
		/// </summary>
		public static void Authenticate(Action<bool> onDone)
		{
			if (onDone != null)
			{
				onDone(false);
			}
		}
	}
}
