// Stand-in for the Unity engine API (UnityEngine.UIVertex).
namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;

		// a white vertex at the origin
		public static UIVertex simpleVert
		{
			get
			{
				UIVertex v = new UIVertex();
				v.position = Vector3.zero;
				v.color = new Color32(255, 255, 255, 255);
				v.uv0 = Vector2.zero;
				return v;
			}
		}
	}
}
