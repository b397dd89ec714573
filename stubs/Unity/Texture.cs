// Stand-in for the Unity engine API (UnityEngine.Texture).
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		// A blank texture (placeholder for missing art).
		internal Texture()
		{
		}

		public virtual int width
		{
			get { return m_Width; }
		}

		public virtual int height
		{
			get { return m_Height; }
		}
	}
}
