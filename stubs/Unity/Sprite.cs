// Stand-in for the Unity engine API (UnityEngine.Sprite).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Rect m_Rect;
		private Vector4 m_Border;

		// A blank sprite (placeholder for missing art).
		internal Sprite()
		{
		}

		public Rect rect
		{
			get { return m_Rect; }
		}

		public Vector4 border
		{
			get { return m_Border; }
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite sprite = new Sprite();
			sprite.m_Rect = rect;
			return sprite;
		}
	}
}
