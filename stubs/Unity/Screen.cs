// Stand-in for the Unity engine API (UnityEngine.Screen).
namespace UnityEngine
{
	public static class Screen
	{
		static int s_SleepTimeout = SleepTimeout.SystemSetting;

		public static int width
		{
			// Fixed here, unlike Unity, which reports the real screen width.
			get { return 1920; }
		}

		public static int height
		{
			get { return 1080; }
		}

		public static int sleepTimeout
		{
			get { return s_SleepTimeout; }
			set { s_SleepTimeout = value; }
		}
	}
}
