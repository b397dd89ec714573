using UnityEngine;

/// <summary>
/// Indicator of the super jetpack charge: a ring where the touch started and an arrow pointing from
/// it to the finger while the swipe is long enough.
/// </summary>
public class SuperChargeIndicatorUI : MonoBehaviour
{
	public static SuperChargeIndicatorUI Instance { get; protected set; }

	public RectTransform indicator;
	public RectTransform arrow;

	protected Vector2 startPos;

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
	/// touchStartPos is in screen pixels.
	/// </summary>
	public void Show(Vector2 touchStartPos)
	{
		startPos = touchStartPos;
		if (indicator != null)
		{
			indicator.position = new Vector3(touchStartPos.x, touchStartPos.y, indicator.position.z);
			indicator.gameObject.SetActive(true);
		}
		if (arrow != null)
		{
			arrow.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Turns the arrow towards touchPos (screen pixels), e.g. a touch straight above the start
	/// gives 90 degrees.
	/// </summary>
	public void UpdateDirection(Vector2 touchPos, bool showArrow)
	{
		if (arrow != null)
		{
			arrow.gameObject.SetActive(showArrow);
			Vector2 dir = touchPos - startPos;
			float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
			arrow.localRotation = Quaternion.Euler(0f, 0f, angle);
		}
	}

	public void Hide()
	{
		if (indicator != null)
		{
			indicator.gameObject.SetActive(false);
		}
		if (arrow != null)
		{
			arrow.gameObject.SetActive(false);
		}
	}
}
