// Stand-in for the Unity engine API (UnityEngine.CharacterController).
namespace UnityEngine
{
	// No collision world: Move moves the transform by the whole motion and touches nothing.
	public class CharacterController : Collider
	{
		private readonly float m_Radius = 0.5f;
		private readonly float m_Height = 2f;
		private readonly Vector3 m_Center = Vector3.zero;
		private readonly float m_SlopeLimit = 45f;
		private Vector3 m_Velocity = Vector3.zero;

		public float radius
		{
			get { return m_Radius; }
		}

		public float height
		{
			get { return m_Height; }
		}

		public Vector3 center
		{
			get { return m_Center; }
		}

		public float slopeLimit
		{
			get { return m_SlopeLimit; }
		}

		// Velocity of the last Move (motion over that frame's delta time).
		public Vector3 velocity
		{
			get { return m_Velocity; }
		}

		public bool isGrounded
		{
			get { return false; }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			transform.position += motion;
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? motion / dt : Vector3.zero;
			return CollisionFlags.None;
		}

		internal override Bounds ComputeBounds()
		{
			float d = m_Radius * 2f;
			return WorldBox(m_Center, new Vector3(d, System.Math.Max(m_Height, d), d));
		}
	}
}
