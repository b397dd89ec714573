// Stand-in for the Google Analytics service: hits are kept locally and nothing is sent.
using System.Collections.Generic;

namespace GoogleAnalytics
{
	public static class GoogleAnalyticsService
	{
		/// <summary>
		/// Screen hits logged since the last dispatch.
		/// </summary>
		public static readonly List<string> PendingScreenHits = new List<string>();

		public static void LogScreen(string screenName)
		{
			PendingScreenHits.Add(screenName);
		}

		/// <summary>
		/// Drops the pending hits; nothing is sent.
		/// </summary>
		public static void Dispatch()
		{
			PendingScreenHits.Clear();
		}
	}
}
