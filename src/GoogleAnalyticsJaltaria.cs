using GoogleAnalytics;

/// <summary>
/// Screen views for Google Analytics. Hits are queued and sent when a server request starts.
/// </summary>
public static class GoogleAnalyticsJaltaria
{
	public static void LogScreen(string screenName)
	{
		GoogleAnalyticsService.LogScreen(screenName);
	}

	public static void DispatchHits()
	{
		GoogleAnalyticsService.Dispatch();
	}
}
