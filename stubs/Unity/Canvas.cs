// Stand-in for the Unity engine API (UnityEngine.Canvas).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		bool m_PixelPerfect;

		public bool pixelPerfect
		{
			get { return m_PixelPerfect; }
			set { m_PixelPerfect = value; }
		}

		// Nothing is drawn, so there is no pending canvas work to flush.
		public static void ForceUpdateCanvases()
		{
		}
	}
}
