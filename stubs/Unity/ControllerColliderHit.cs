// Stand-in for the Unity engine API (UnityEngine.ControllerColliderHit).
namespace UnityEngine
{
	public class ControllerColliderHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Normal;

		public Collider collider { get { return m_Collider; } }
		public Vector3 normal { get { return m_Normal; } }
	}
}
