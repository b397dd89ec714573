// Stand-in for the Unity engine API (UnityEngine.TrackedReference).
namespace UnityEngine
{
	public class TrackedReference
	{
		internal TrackedReference()
		{
		}
	}
}
