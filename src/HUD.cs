using UnityEngine;

/// <summary>
/// The play screen's HUD canvas. Places HUD items over world positions (bot emotes, tutorials).
/// </summary>
public class HUD : MonoBehaviour
{
	public static HUD Instance { get; protected set; }

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// The anchored position (from the HUD's centre) over worldPos as seen by the main camera.
	/// screen is 0 when the point is on screen and 1 when it is off screen or behind the camera.
	/// </summary>
	public static Vector2 WorldToHudPosition(Vector3 worldPos, out int screen)
	{
		screen = 1;
		Camera cam = Camera.main;
		if (cam == null || Instance == null)
		{
			return Vector2.zero;
		}

		Vector3 viewportPos = cam.WorldToViewportPoint(worldPos);
		if (viewportPos.z > 0f && viewportPos.x >= 0f && viewportPos.x <= 1f && viewportPos.y >= 0f && viewportPos.y <= 1f)
		{
			screen = 0;
		}

		RectTransform hudRect = Instance.transform as RectTransform;
		Vector2 size = hudRect != null ? new Vector2(hudRect.rect.width, hudRect.rect.height) : new Vector2(Screen.width, Screen.height);
		// e.g. the viewport's right edge (x = 1) maps to half the HUD's width.
		return new Vector2((viewportPos.x - 0.5f) * size.x, (viewportPos.y - 0.5f) * size.y);
	}
}
