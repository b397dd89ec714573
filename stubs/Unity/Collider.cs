// Stand-in for the Unity engine API (UnityEngine.Collider).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool m_Enabled = true;
		private bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		// World-space axis-aligned box of the collider (a point at the transform for the plain base).
		public Bounds bounds
		{
			get { return ComputeBounds(); }
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 lo = b.center - b.extents;
			Vector3 hi = b.center + b.extents;
			return new Vector3(
				Mathf.Clamp(position.x, lo.x, hi.x),
				Mathf.Clamp(position.y, lo.y, hi.y),
				Mathf.Clamp(position.z, lo.z, hi.z));
		}

		internal virtual Bounds ComputeBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}

		// World box around a local box (center, size) under the transform's rotation and scale.
		internal Bounds WorldBox(Vector3 localCenter, Vector3 localSize)
		{
			Transform t = transform;
			Vector3 scale = t.lossyScale;
			Quaternion rot = t.rotation;
			Vector3 scaledCenter = new Vector3(localCenter.x * scale.x, localCenter.y * scale.y, localCenter.z * scale.z);
			Vector3 half = new Vector3(
				Math.Abs(localSize.x * scale.x) * 0.5f,
				Math.Abs(localSize.y * scale.y) * 0.5f,
				Math.Abs(localSize.z * scale.z) * 0.5f);
			Vector3 ax = rot * new Vector3(half.x, 0f, 0f);
			Vector3 ay = rot * new Vector3(0f, half.y, 0f);
			Vector3 az = rot * new Vector3(0f, 0f, half.z);
			Vector3 extents = new Vector3(
				Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
				Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
				Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
			return new Bounds(t.position + rot * scaledCenter, extents * 2f);
		}
	}
}
