/*
 * When claim is pressed, closes this confirmation, raises the static OnClaimClicked event for any
 * listeners, then opens the Quests window.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class DailyGemPackPurchaseConfirmation : BaseWindow
{

	public delegate void DailyGemPackPurchaseConfirmationEvent();
	public static event DailyGemPackPurchaseConfirmationEvent OnClaimClicked;

	public void OnClaimClick()
	{
		OnClose();
		if(OnClaimClicked != null)
		{
			OnClaimClicked();
		}	
		OpenOther("Quests");
	}
}
