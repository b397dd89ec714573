// Stand-in for the Unity engine API (UnityEngine.Mesh).
namespace UnityEngine
{
	// Holds the geometry it is given; nothing is uploaded or drawn.
	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			normals = new Vector3[0];
			uv = new Vector2[0];
			triangles = new int[0];
		}

		public void Optimize()
		{
		}

		public void RecalculateBounds()
		{
		}
	}
}
