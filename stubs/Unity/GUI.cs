// Stand-in for the Unity engine API (UnityEngine.GUI).
namespace UnityEngine
{
	// Immediate-mode drawing: nothing is drawn; color and matrix are kept as set.
	public class GUI
	{
		private static GUISkin s_Skin;
		private static Color s_Color = Color.white;
		private static Matrix4x4 s_Matrix = Matrix4x4.identity;

		public static GUISkin skin
		{
			get
			{
				if (s_Skin == null)
					s_Skin = new GUISkin();
				return s_Skin;
			}
		}

		public static Color color
		{
			get { return s_Color; }
			set { s_Color = value; }
		}

		public static Matrix4x4 matrix
		{
			get { return s_Matrix; }
			set { s_Matrix = value; }
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}
}
