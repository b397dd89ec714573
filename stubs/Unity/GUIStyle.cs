// Stand-in for the Unity engine API (UnityEngine.GUIStyle).
namespace UnityEngine
{
	public sealed class GUIStyle
	{
		internal GUIStyle()
		{
		}
	}
}
