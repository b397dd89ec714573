// Stand-in for the Unity engine API (UnityEngine.Texture2D).
namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		// A blank texture (placeholder for missing art).
		internal Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}
	}
}
