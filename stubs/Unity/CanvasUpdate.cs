// Stand-in for the Unity engine API (UnityEngine.UI.CanvasUpdate).
namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Layout = 1
	}
}
