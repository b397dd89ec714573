// Stand-in for the Unity engine API (UnityEngine.SleepTimeout).
namespace UnityEngine
{
	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		internal const int SystemSetting = -2;
	}
}
