// Stand-in for the Unity engine API (UnityEngine.CharacterController).
namespace UnityEngine
{
	// No collision world: Move moves the transform by the whole motion and touches nothing.
	public class CharacterController : Collider
	{
		private float m_Radius = 0.5f;
		private float m_Height = 2f;
		private Vector3 m_Center = Vector3.zero;
		private float m_SlopeLimit = 45f;
		private Vector3 m_Velocity = Vector3.zero;

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		public float height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public float slopeLimit
		{
			get { return m_SlopeLimit; }
			set { m_SlopeLimit = value; }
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
