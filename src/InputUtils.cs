using UnityEngine;
using UnityEngine.EventSystems;

public static class InputUtils
{
	// True while a finger is down.
	public static bool TouchInputActive
	{
		get { return Input.touchCount > 0; }
	}

	// Screen position of the first finger down, or zero when there is none.
	public static Vector3 TouchScreenPos
	{
		get {
			if (Input.touchCount > 0) {
				return Input.touches[0].position;
			}
			return Vector3.zero;
		}
	}

	/// <summary>
	/// True when the screen point lies inside rect and inside none of exclusionRects (null entries
	/// are skipped). The UI is seen through the event system's camera, as the other touch checks do.
	/// </summary>
	public static bool CheckForRectInput(RectTransform rect, Vector2 screenPos, RectTransform[] exclusionRects = null)
	{
		if (rect == null) return false;
		Camera cam = (EventSystem.current != null) ? EventSystem.current.GetComponent<Camera>() : null;
		if (!RectTransformUtility.RectangleContainsScreenPoint(rect, screenPos, cam)) return false;
		if (exclusionRects != null) {
			foreach (RectTransform exclusion in exclusionRects) {
				if (exclusion != null && RectTransformUtility.RectangleContainsScreenPoint(exclusion, screenPos, cam)) {
					return false;
				}
			}
		}
		return true;
	}
}
