// Stand-in for the Unity engine API (UnityEngine.GUIUtility).
namespace UnityEngine
{
	public class GUIUtility
	{
		// Nothing is drawn, so the GUI matrix is left as it is.
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
		}
	}
}
