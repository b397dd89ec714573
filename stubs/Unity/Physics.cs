// Stand-in for the Unity engine API (UnityEngine.Physics).
using System.Collections.Generic;

namespace UnityEngine
{
	// The collision world is the scene's enabled colliders as their world boxes (Collider.bounds):
	// sphere overlaps and sphere casts test those boxes; a cast ignores the boxes it starts in, as
	// Unity's do. Rays find nothing.
	public class Physics
	{
		public static bool Raycast(Ray ray, float maxDistance)
		{
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		// The nearest box the sphere meets along the way.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in SphereCastAll(origin, radius, direction, maxDistance, layerMask))
			{
				if (!found || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				b.Expand(radius * 2f);
				float distance;
				Vector3 normal;
				if (!b.Contains(origin) && Enter(b, origin, dir, maxDistance, out distance, out normal))
					hits.Add(new RaycastHit(c, origin + dir * distance, normal, distance));
			}
			return hits.ToArray();
		}

		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layermask)
		{
			return new RaycastHit[0];
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Colliders(layerMask))
			{
				if ((c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius)
					found.Add(c);
			}
			return found.ToArray();
		}

		// The enabled colliders of the active scene objects on the mask's layers.
		internal static List<Collider> Colliders(int layerMask)
		{
			List<Collider> colliders = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c.enabled && c.gameObject.activeInHierarchy && ((1 << c.gameObject.layer) & layerMask) != 0)
					colliders.Add(c);
			}
			return colliders;
		}

		// Where a ray from outside the box first enters it (slab test), within maxDistance.
		static bool Enter(Bounds b, Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
			float[] c = { b.center.x, b.center.y, b.center.z }, e = { b.extents.x, b.extents.y, b.extents.z };
			float near = 0f, far = maxDistance;
			int entryAxis = -1;
			distance = 0f;
			normal = Vector3.zero;
			for (int axis = 0; axis < 3; axis++)
			{
				if (Mathf.Abs(d[axis]) < 1e-6f)
				{
					if (o[axis] < c[axis] - e[axis] || o[axis] > c[axis] + e[axis])
						return false;
					continue;
				}
				float t1 = (c[axis] - e[axis] - o[axis]) / d[axis], t2 = (c[axis] + e[axis] - o[axis]) / d[axis];
				if (t1 > t2)
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				if (t1 > near)
				{
					near = t1;
					entryAxis = axis;
				}
				far = Mathf.Min(far, t2);
				if (near > far)
					return false;
			}
			if (entryAxis >= 0)
			{
				float[] n = new float[3];
				n[entryAxis] = d[entryAxis] > 0 ? -1f : 1f;
				normal = new Vector3(n[0], n[1], n[2]);
			}
			distance = near;
			return true;
		}
	}
}
