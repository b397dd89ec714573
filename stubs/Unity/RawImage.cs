// Stand-in for the Unity engine API (UnityEngine.UI.RawImage).
namespace UnityEngine.UI
{
	public class RawImage : MaskableGraphic
	{
		Texture m_Texture;

		public Texture texture
		{
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}
}
