// Stand-in for the Unity engine API (UnityEngine.CharacterController).
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Move goes axis by axis (x, y, z) and stops against the solid colliders of the scene (enabled,
	// not triggers, not character controllers) that it runs into: it ends touching the box's face,
	// reports the side in its flags and sends OnControllerColliderHit. Boxes it starts inside do not
	// stop it.
	public class CharacterController : Collider
	{
		private readonly float m_Radius = 0.5f;
		private readonly float m_Height = 2f;
		private readonly Vector3 m_Center = Vector3.zero;
		private readonly float m_SlopeLimit = 45f;
		private Vector3 m_Velocity = Vector3.zero;
		private bool m_IsGrounded;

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

		// The last Move ended on a floor.
		public bool isGrounded
		{
			get { return m_IsGrounded; }
		}

		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position;
			List<Collider> solids = new List<Collider>();
			foreach (Collider c in Physics.Colliders(~0))
			{
				if (!c.isTrigger && !(c is CharacterController) && !Overlap(c.bounds, bounds))
					solids.Add(c);
			}
			CollisionFlags flags = CollisionFlags.None;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			float[] step = { motion.x, motion.y, motion.z };
			for (int axis = 0; axis < 3; axis++)
			{
				if (step[axis] == 0f)
					continue;
				transform.position += Axis(axis, step[axis]);
				foreach (Collider solid in solids)
				{
					Bounds me = bounds, other = solid.bounds;
					if (!Overlap(other, me))
						continue;
					float sign = step[axis] > 0 ? 1f : -1f;
					float depth = Get(me.extents, axis) + Get(other.extents, axis) - sign * (Get(other.center, axis) - Get(me.center, axis));
					transform.position -= Axis(axis, sign * depth);
					flags |= axis != 1 ? CollisionFlags.Sides : (sign < 0 ? CollisionFlags.Below : CollisionFlags.Above);
					ControllerColliderHit hit = new ControllerColliderHit();
					hit.m_Collider = solid;
					hit.m_Normal = Axis(axis, -sign);
					hits.Add(hit);
				}
			}
			float dt = Time.deltaTime;
			m_Velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
			m_IsGrounded = (flags & CollisionFlags.Below) != 0;
			foreach (ControllerColliderHit hit in hits)
			{
				SendHit(hit);
			}
			return flags;
		}

		// The capsule stands upright whatever the transform's rotation.
		internal override Bounds ComputeBounds()
		{
			float d = m_Radius * 2f;
			Vector3 s = transform.lossyScale;
			Vector3 c = new Vector3(m_Center.x * s.x, m_Center.y * s.y, m_Center.z * s.z);
			return new Bounds(transform.position + c, new Vector3(d * Mathf.Abs(s.x), System.Math.Max(m_Height, d) * Mathf.Abs(s.y), d * Mathf.Abs(s.z)));
		}

		void SendHit(ControllerColliderHit hit)
		{
			foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
			{
				MethodInfo m = Engine.FindMessage(mb.GetType(), "OnControllerColliderHit", typeof(MonoBehaviour), new[] { typeof(ControllerColliderHit) });
				if (m != null && mb.enabled)
					Engine.Call(mb, m, new object[] { hit });
			}
		}

		// Boxes overlap when they share more than a touching face.
		static bool Overlap(Bounds a, Bounds b)
		{
			const float skin = 1e-4f;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(Get(a.center, axis) - Get(b.center, axis)) >= Get(a.extents, axis) + Get(b.extents, axis) - skin)
					return false;
			}
			return true;
		}

		static float Get(Vector3 v, int axis)
		{
			return axis == 0 ? v.x : (axis == 1 ? v.y : v.z);
		}

		static Vector3 Axis(int axis, float value)
		{
			return new Vector3(axis == 0 ? value : 0f, axis == 1 ? value : 0f, axis == 2 ? value : 0f);
		}
	}
}
