// Stand-in for the Unity engine API (UnityEngine.Gizmos).
namespace UnityEngine
{
	// Editor drawing aids: nothing is drawn; color and matrix are kept as set.
	public sealed class Gizmos
	{
		private static Color s_Color = Color.white;
		private static Matrix4x4 s_Matrix = Matrix4x4.identity;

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

		public static void DrawRay(Vector3 from, Vector3 direction)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}
