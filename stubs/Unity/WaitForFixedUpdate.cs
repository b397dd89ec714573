// Stand-in for the Unity engine API (UnityEngine.WaitForFixedUpdate).
namespace UnityEngine
{
	public sealed class WaitForFixedUpdate
	{
	}
}
