// Stand-in for the Unity engine API (UnityEngine.Rigidbody).
namespace UnityEngine
{
	// No simulation: the settings are stored, forces have no effect.
	public class Rigidbody : Component
	{
		private RigidbodyConstraints m_Constraints = RigidbodyConstraints.None;
		private Vector3 m_AngularVelocity = Vector3.zero;
		private bool m_IsKinematic;
		private bool m_UseGravity = true;

		public RigidbodyConstraints constraints
		{
			get { return m_Constraints; }
			set { m_Constraints = value; }
		}

		public Vector3 angularVelocity
		{
			get { return m_AngularVelocity; }
			set { m_AngularVelocity = value; }
		}

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public bool useGravity
		{
			get { return m_UseGravity; }
			set { m_UseGravity = value; }
		}

		public void AddForce(Vector3 force, ForceMode mode)
		{
		}
	}
}
