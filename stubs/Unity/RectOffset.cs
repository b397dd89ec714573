// Stand-in for the Unity engine API (UnityEngine.RectOffset).
namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
	}
}
