// Stand-in for the Unity engine API (UnityEngine.Canvas).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public bool pixelPerfect
		{
			get { return false; }
		}

		// Nothing is drawn, so there is no pending canvas work to flush.
		public static void ForceUpdateCanvases()
		{
		}
	}
}
