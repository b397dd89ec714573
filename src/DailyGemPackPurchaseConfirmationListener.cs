/*
 * Restores full opacity and interactivity of its CanvasGroup when the gem pack confirmation raises
 * OnClaimClicked.
 */
using UnityEngine;

public class DailyGemPackPurchaseConfirmationListener : MonoBehaviour {

	// Use this for initialization
	void Start ()
	{
		DailyGemPackPurchaseConfirmation.OnClaimClicked -= HandleDailyGemClaimClick; 
		DailyGemPackPurchaseConfirmation.OnClaimClicked += HandleDailyGemClaimClick;
	}

	private void OnDestroy()
	{
		// The event is static, so the handler must be removed here or the event keeps referencing
		// this destroyed component.
		DailyGemPackPurchaseConfirmation.OnClaimClicked -= HandleDailyGemClaimClick;
	}

	public void HandleDailyGemClaimClick()
	{
		CanvasGroup cGroup = GetComponent<CanvasGroup>();
		if(cGroup != null)
		{
			cGroup.interactable = true;
			cGroup.alpha = 1f;
		}
	}
}
