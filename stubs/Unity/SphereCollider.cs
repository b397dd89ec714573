// Stand-in for the Unity engine API (UnityEngine.SphereCollider).
using System;

namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		private float m_Radius = 0.5f;

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		/// <summary>
		/// There is no center offset, so the bounds always sit on the transform position, unlike
		/// Unity, which adds SphereCollider.center.
		/// </summary>
		internal override Bounds ComputeBounds()
		{
			Vector3 s = transform.lossyScale;
			float scale = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			float d = m_Radius * scale * 2f;
			return new Bounds(transform.position, new Vector3(d, d, d));
		}
	}
}
