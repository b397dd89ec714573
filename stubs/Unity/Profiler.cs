// Stand-in for the Unity engine API (UnityEngine.Profiler, the pre-5.5 location).
namespace UnityEngine
{
	public sealed class Profiler
	{
		public static int maxNumberOfSamplesPerFrame { get; set; }
	}
}
