// Plain stand-in for the Prime31 Play Game Services plugin: never signed in, does nothing.
namespace Prime31
{
	public static class PlayGameServices
	{
		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
		}

		public static void showAchievements()
		{
		}

		public static void signOut()
		{
		}
	}
}
