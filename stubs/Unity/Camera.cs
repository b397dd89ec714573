// Stand-in for the Unity engine API (UnityEngine.Camera).
using System;

namespace UnityEngine
{
	// Nothing is rendered; the point conversions are a plain perspective projection from the
	// camera's transform, field of view and the screen size.
	public class Camera : Behaviour
	{
		private const float nearClipPlane = 0.3f;

		/// <summary>
		/// Fixed at 60 and read-only here; Unity's fieldOfView can be set.
		/// </summary>
		private readonly float m_FieldOfView = 60f;
		/// <summary>
		/// The viewport rect is fixed to the full screen here; Unity's can be set.
		/// </summary>
		private readonly Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

		// The first enabled camera tagged MainCamera, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera first = null;
				Camera[] cameras = FindObjectsOfType<Camera>();
				for (int i = 0; i < cameras.Length; i++)
				{
					Camera cam = cameras[i];
					if (cam == null || !cam.isActiveAndEnabled)
						continue;
					if (cam.tag == "MainCamera")
						return cam;
					if (first == null)
						first = cam;
				}
				// Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this
				// stub falls back to the first enabled camera.
				return first;
			}
		}

		public float fieldOfView
		{
			get { return m_FieldOfView; }
		}

		public Rect rect
		{
			get { return m_Rect; }
		}

		public RenderTexture targetTexture
		{
			// Always null here; Unity's targetTexture can be set.
			get { return null; }
		}

		public int pixelWidth
		{
			get { return (int)(TargetWidth() * m_Rect.width); }
		}

		public int pixelHeight
		{
			get { return (int)(TargetHeight() * m_Rect.height); }
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeightAtUnitDistance();
			float halfWidth = halfHeight * Aspect();
			float depth = local.z;
			if (Math.Abs(depth) < 1E-06f)
				depth = depth < 0f ? -1E-06f : 1E-06f;
			return new Vector3(
				0.5f + local.x / (depth * halfWidth) * 0.5f,
				0.5f + local.y / (depth * halfHeight) * 0.5f,
				local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreen(WorldToViewportPoint(position));
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeightAtUnitDistance();
			float halfWidth = halfHeight * Aspect();
			Vector3 local = new Vector3(
				(position.x - 0.5f) * 2f * halfWidth * position.z,
				(position.y - 0.5f) * 2f * halfHeight * position.z,
				position.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ViewportPointToRay(Vector3 pos)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 pos)
		{
			return ViewportPointToRay(ScreenToViewport(pos));
		}

		private Vector3 ViewportToScreen(Vector3 viewport)
		{
			float w = TargetWidth();
			float h = TargetHeight();
			return new Vector3(
				(m_Rect.xMin + viewport.x * m_Rect.width) * w,
				(m_Rect.yMin + viewport.y * m_Rect.height) * h,
				viewport.z);
		}

		private Vector3 ScreenToViewport(Vector3 screen)
		{
			float pw = Math.Max(1f, TargetWidth() * m_Rect.width);
			float ph = Math.Max(1f, TargetHeight() * m_Rect.height);
			return new Vector3(
				(screen.x - m_Rect.xMin * TargetWidth()) / pw,
				(screen.y - m_Rect.yMin * TargetHeight()) / ph,
				screen.z);
		}

		private float HalfHeightAtUnitDistance()
		{
			return (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		private float Aspect()
		{
			float h = TargetHeight() * m_Rect.height;
			return h > 0f ? TargetWidth() * m_Rect.width / h : 1f;
		}

		// no target texture is set: the camera renders to the screen
		private float TargetWidth()
		{
			return Screen.width;
		}

		private float TargetHeight()
		{
			return Screen.height;
		}
	}
}
