// Stand-in for the Unity engine API (UnityEngine.Caching).
namespace UnityEngine
{
	// Nothing is cached: bundles are read from their files each time.
	public sealed class Caching
	{
		public static bool CleanCache()
		{
			return true;
		}
	}
}
