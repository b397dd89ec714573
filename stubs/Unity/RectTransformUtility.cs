// Stand-in for the Unity engine API (UnityEngine.RectTransformUtility).
namespace UnityEngine
{
	/// <summary>
	/// ScreenPointToRay below is private here, whereas Unity's
	/// RectTransformUtility.ScreenPointToRay is public.
	/// </summary>
	public sealed class RectTransformUtility
	{
		// With no camera, screen pixels are world units seen from z = -100 along +z (an overlay canvas).
		static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			if (cam != null)
				return cam.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0f));
			return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
		}

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Ray ray = ScreenPointToRay(cam, screenPoint);
			Vector3 normal = rect.rotation * Vector3.back;
			float denom = Vector3.Dot(ray.direction, normal);
			if (Mathf.Approximately(denom, 0f))
				return false;
			float dist = Vector3.Dot(rect.position - ray.origin, normal) / denom;
			// A hit at exactly zero distance counts here, whereas Unity's Plane.Raycast test
			// rejects it.
			if (dist < 0f)
				return false;
			worldPoint = ray.origin + ray.direction * dist;
			return true;
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			Vector3 worldPoint;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
				return false;
			Vector3 local = rect.InverseTransformPoint(worldPoint);
			return rect.rect.Contains(new Vector2(local.x, local.y));
		}

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null)
				return new Vector2(worldPoint.x, worldPoint.y);
			return cam.WorldToScreenPoint(worldPoint);
		}

		// Snaps the rect's world corners to whole pixels (the canvas is taken as 1 unit = 1 pixel).
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas)
		{
			Rect r = rectTransform.rect;
			Vector3 min = rectTransform.TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			Vector3 max = rectTransform.TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			Vector3 snappedMin = rectTransform.InverseTransformPoint(new Vector3(Mathf.Round(min.x), Mathf.Round(min.y), min.z));
			Vector3 snappedMax = rectTransform.InverseTransformPoint(new Vector3(Mathf.Round(max.x), Mathf.Round(max.y), max.z));
			return new Rect(snappedMin.x, snappedMin.y, snappedMax.x - snappedMin.x, snappedMax.y - snappedMin.y);
		}
	}
}
