// Stand-in for the Google Analytics service: nothing is logged or sent.
namespace GoogleAnalytics
{
	public static class GoogleAnalyticsService
	{
		public static void LogScreen(string screenName)
		{
		}

		public static void Dispatch()
		{
		}
	}
}
