// Stand-in for the Unity engine API (UnityEngine.WaitForEndOfFrame).
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame
	{
	}
}
