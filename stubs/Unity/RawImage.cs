// Stand-in for the Unity engine API (UnityEngine.UI.RawImage).
namespace UnityEngine.UI
{
	public class RawImage : Graphic
	{
		public Texture texture
		{
			get { return null; }
		}
	}
}
