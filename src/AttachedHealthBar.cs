using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A health bar on the HUD that follows a character: it stays over the character's position
/// raised by the world offset, and its fill shows health over max health.
/// </summary>
public class AttachedHealthBar : MonoBehaviour
{
	public Image fillImage;

	protected StatCharacterJaltaria target;
	protected float worldOffset;

	public void Show(StatCharacterJaltaria stats, float offset)
	{
		target = stats;
		worldOffset = offset;
		gameObject.SetActive(true);
		UpdateBar();
	}

	/// <summary>
	/// Stops following and goes away.
	/// </summary>
	public void Hide()
	{
		target = null;
		DelayedDestroy();
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame.
	/// </summary>
	public void DelayedDestroy()
	{
		Destroy(gameObject);
	}

	protected void LateUpdate()
	{
		UpdateBar();
	}

	protected void UpdateBar()
	{
		if (target == null || target.health == null || target.maxHealth == null)
		{
			return;
		}

		if (fillImage != null)
		{
			fillImage.fillAmount = target.maxHealth.IntValue > 0 ? Mathf.Clamp01((float)target.health.IntValue / target.maxHealth.IntValue) : 0;
		}

		RectTransform rectTransform = transform as RectTransform;
		if (rectTransform != null)
		{
			int screen;
			rectTransform.anchoredPosition = HUD.WorldToHudPosition(target.transform.position + Vector3.up * worldOffset, out screen);
		}
	}
}
