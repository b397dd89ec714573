// Plain stand-in for the Prime31 Etcetera for Android plugin: local notifications are not shown.
namespace Prime31
{
	public static class EtceteraAndroid
	{
		private static int lastNotificationId;

		/// <summary>Shows nothing; returns a new notification id each call.</summary>
		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			return ++lastNotificationId;
		}

		public static void cancelNotification(int notificationId)
		{
		}

		public static void cancelAllNotifications()
		{
		}

		public static void checkForNotifications()
		{
		}
	}
}
