using UnityEngine;

/// <summary>
/// A special popup that takes over a combo popup once the combo reaches minimumTier. ComboCounter
/// skips the popup's own sound when this plays.
/// </summary>
public class ToastyController : MonoBehaviour
{
	public bool toastyEnabled = true;
	/// <summary>
	/// Index into ComboCounter.comboPopups from which on the toasty plays.
	/// </summary>
	public int minimumTier = 0;
	public Animator animator;
	public string triggerName = "Toasty";

	public bool IsToastyEnabled
	{
		get { return toastyEnabled && isActiveAndEnabled; }
	}

	/// <summary>
	/// Plays the toasty for a reached combo tier and returns whether it played.
	/// </summary>
	public bool ComboTierReached(int tier)
	{
		if (!IsToastyEnabled || tier < minimumTier)
		{
			return false;
		}
		if (animator != null)
		{
			animator.SetTrigger(triggerName);
		}
		return true;
	}
}
