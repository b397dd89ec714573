// Plain stand-in for the Prime31 Play Game Services plugin: no Google Play behind it; it keeps
// the achievements unlocked on this device and shows nothing.
using System.Collections.Generic;

namespace Prime31
{
	public static class PlayGameServices
	{
		static readonly HashSet<string> unlocked = new HashSet<string>();

		public static IReadOnlyCollection<string> UnlockedAchievements
		{
			get { return unlocked; }
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			unlocked.Add(achievementId);
		}

		public static void showAchievements()
		{
		}

		public static void signOut()
		{
		}
	}
}
