// Stand-in for the Unity engine API (UnityEngine.GUILayoutOption).
namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		internal GUILayoutOption()
		{
		}
	}
}
