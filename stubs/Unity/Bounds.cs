// Stand-in for the Unity engine API (UnityEngine.Bounds).
namespace UnityEngine
{
	public struct Bounds
	{
		private Vector3 m_Center;
		private Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		/// <summary>
		/// Read-only here; in Unity, center, size and extents can also be set.
		/// </summary>
		public Vector3 center { get { return m_Center; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 extents { get { return m_Extents; } }

		/// <summary>
		/// Private here, unlike Unity's public min and max.
		/// </summary>
		private Vector3 min { get { return m_Center - m_Extents; } }
		private Vector3 max { get { return m_Center + m_Extents; } }

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return point.x >= lo.x && point.x <= hi.x
				&& point.y >= lo.y && point.y <= hi.y
				&& point.z >= lo.z && point.z <= hi.z;
		}

		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			Vector3 otherLo = bounds.min;
			Vector3 otherHi = bounds.max;
			return lo.x <= otherHi.x && hi.x >= otherLo.x
				&& lo.y <= otherHi.y && hi.y >= otherLo.y
				&& lo.z <= otherHi.z && hi.z >= otherLo.z;
		}

		// Grows the size by amount along each axis.
		public void Expand(float amount)
		{
			amount *= 0.5f;
			m_Extents += new Vector3(amount, amount, amount);
		}

		public override string ToString()
		{
			return string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
		}
	}
}
