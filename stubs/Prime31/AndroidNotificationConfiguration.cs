// Plain stand-in for the Prime31 Etcetera for Android plugin: the settings of a local notification.
namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		/// <summary>Nothing is shown, so the settings are not kept.</summary>
		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
		}
	}
}
