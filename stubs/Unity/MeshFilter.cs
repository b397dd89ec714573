// Stand-in for the Unity engine API (UnityEngine.MeshFilter).
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		private Mesh m_SharedMesh;

		public Mesh sharedMesh
		{
			get { return m_SharedMesh; }
			set { m_SharedMesh = value; }
		}
	}
}
