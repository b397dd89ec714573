/*
 * Clicking shows or hides toggleObject. It either fades a CanvasGroup or switches the GameObject's
 * active state, and it plays an on or off cue chosen from the state before the flip.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class ButtonToggle : ButtonBase
{
	public GameObject toggleObject;

	public bool toggleCanvasGroup;
	protected CanvasGroup toggleObjectCanvasGroup;

	public SoundCue onSound;
	public SoundCue offSound;

	//****************************************************************	
	protected override void Start()
	{
		base.Start();

		// Start reads toggleObject here without a null check, so toggleObject must be assigned.
		toggleObjectCanvasGroup = toggleObject.GetComponent<CanvasGroup>();

		// Unassigned on or off cues fall back to the button's ClickSound, so PlayPooledCue always
		// has a cue to play.
		if (onSound == null)
			onSound = ClickSound;

		if (offSound == null)
			offSound = ClickSound;

		// We are playing sounds dynamically instead of assigning to button sounds, need to edit our own event trigger, so we can't just inherit the erring from base button
		if (Application.isPlaying)
		{
			SoundManager.Instance.EnsureSoundCueExistsInPool(onSound, 1);
			SoundManager.Instance.EnsureSoundCueExistsInPool(offSound, 1);
		}
	}

	//****************************************************************	
	public override void OnPointerClick(PointerEventData eventData)
	{
		// While a tooltip is showing, the whole click is dropped, including the OnButtonClicked
		// notification at the end.
		if (ToolTipManager.Instance != null && ToolTipManager.Instance.IsToolTipActive)
			return;

		base.OnPointerClick(eventData);

		if (interactable)
		{
			// The general click cue plays first, then the on or off cue below, so both sounds are
			// heard.
			SoundManager.Instance.PlayPooledCue(ClickSound);

			// Toggle the toggle object
			if (toggleObject != null)
			{
				// Toggle via canvas group alpha
				if (toggleCanvasGroup && toggleObjectCanvasGroup!=null)
				{
					SoundManager.Instance.PlayPooledCue(toggleObjectCanvasGroup.interactable ? offSound : onSound);

					// interactable acts as the logical on or off flag; alpha only follows it
					// through the fade.
					toggleObjectCanvasGroup.interactable = !toggleObjectCanvasGroup.interactable;
					// Stopping the running fade first keeps two fades from fighting when clicks
					// come in quickly.
					StopAllCoroutines();
					StartCoroutine(LerpToAlpha(toggleObjectCanvasGroup, toggleObjectCanvasGroup.interactable ? 1f : 0f, 4f));
				}
				// Toggle via gameobject activation
				else
				{
					SoundManager.Instance.PlayPooledCue(toggleObject.activeSelf ? offSound : onSound);
					toggleObject.SetActive(!toggleObject.activeSelf);
				}
			}
		}

		if (OnButtonClicked != null)
			OnButtonClicked(this);
	}

	//****************************************************************	
	private IEnumerator LerpToAlpha(CanvasGroup group, float target, float speed)
	{
		// MoveTowards never overshoots, so alpha ends exactly on the target and the loop ends. At
		// speed 4 a full fade from 0 to 1 takes 0.25 seconds, and unscaled time keeps it running
		// while the game is paused.
		while (group.alpha != target)
		{
			group.alpha = Mathf.MoveTowards(group.alpha, target, speed * Time.unscaledDeltaTime);
			yield return null;
		}
	}
}
