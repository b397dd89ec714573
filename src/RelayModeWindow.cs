/*
 * Drives the relay mode window: it lists the current relay's legs, shows the chosen leg's info and
 * the total score, and offers Go and a paid reset. Setting SelectedLevelKey also stores it in UI
 * state, where RelayCharacterSelectPopup reads it after Go opens that popup. The starting leg
 * comes from the "RelayPanelInitialLegIndex" scene variable, which RelaySourceUI pushes and
 * FetchData pops. The reset goes through PurchaseConfirmationUI with started, finished and
 * cancelled callbacks. isWaitingForResetResponse and the disabled button block repeat clicks until
 * the finished or cancelled callback runs.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class RelayModeWindow : BaseWindow 
{
	public MissionStatusList missionList;
	public Button resetButton;
	public Graphic resetParent;

	protected string selectedLevelKey;

	public Text totalScoreText;

	protected int initialSelectedLegIndex = -1;

	public RelayInfoPanel relayInfo;

	protected bool isWaitingForResetResponse = false;

	/// <summary>
	/// Every assignment goes through PushVar, so the stored UI state always matches the selected
	/// key.
	/// </summary>
	public string SelectedLevelKey { get { return selectedLevelKey; } 
		protected set 
		{ 
			selectedLevelKey = value; 
			PushVar("SelectedRelayLevelKey", selectedLevelKey); 
		} }

	public override void Init( BaseWindowFactory f, WindowStackEntry w, bool editorMode = false )
	{
        if (!StaticDataManager.IsDataLoaded("relayDb"))
        {
            RelayManager.LoadRelayData();
        }

		missionList.OnSelected -= HandleMissionSelected;
		missionList.OnSelected += HandleMissionSelected; 
		
		missionList.Init();

		base.Init( f, w, editorMode );
	}

	protected override void OnDestroy()
	{
		missionList.OnSelected -= HandleMissionSelected;
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// Popping removes the variable, so it affects only the first display after it was pushed.
	/// TryParse writes 0 when parsing fails, so a missing or non-numeric value gives 0, not -1.
	/// </summary>
	public void FetchData(string sceneKey)
	{
		//Set initial leg
		string varValue = UIStateManager.Instance.PopCurrentSceneVar("RelayPanelInitialLegIndex");
		initialSelectedLegIndex = -1;
		int.TryParse( varValue, out initialSelectedLegIndex );
	}
	
	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);

		RelayManager.RelayInstance relay = RelayManager.GetCurrentRelayMode();

		// A default is chosen only while nothing is selected, so later refreshes keep the player's
		// choice. Any non-positive initial index becomes 0, and a current leg above 0 overrides
		// it. For example, an initial index of 2 with current leg 3 selects leg 3.
		if (SelectedLevelKey == null && relay.levelKeys.Length > 0)
		{
			int initialLegIndex = (initialSelectedLegIndex <= 0) ? 0 : initialSelectedLegIndex;

			int currentLeg = RelayManager.GetCurrentLevelLegIndex();
			if (currentLeg > 0)
			{
				initialLegIndex = currentLeg;
			}

			SelectedLevelKey = relay.levelKeys[ initialLegIndex ];
		}

		// SELECT MISSION LEVEL
		missionList.UpdateList( relay.levelKeys, selectedLevelKey);

        int score = RelayManager.GetRelayTotalScoreForCurrentRelay();
		// A score of zero or below is shown as "--".
		totalScoreText.text = score <= 0 ? "--" : score.ToString();

		if (relayInfo != null)
		{
			relayInfo.Init(relay, selectedLevelKey);
		}

		if (resetParent != null)
		{
			// The reset control is shown only once the relay has some progress.
			resetParent.gameObject.SetActive( RelayManager.HasAnyProgress );
		}

		base.UpdateDisplay(sceneKey);
	}
    
	public void HandleMissionSelected(ListItemBase selectedItem)
	{
		MissionStatusListItem missionItem = selectedItem as MissionStatusListItem;
		if ( missionItem != null )
		{
			SelectedLevelKey = missionItem.LevelKey;
			ForceRefresh();
		}
	}

	/// <summary>
	/// The selected key is passed as both arguments. When the level is not ready, the manager's own
	/// error text is shown.
	/// </summary>
	public void GoButtonClick()
	{
		if (selectedLevelKey != null)
		{
			string error;

			if (RelayManager.GetLevelReadyToPlayInCurrentRelay(selectedLevelKey, out error, selectedLevelKey))
            {
				OpenOther("RelayCharacterSelectPopup");
            }
			else
			{
				MenuUIManager.Instance.ShowMsgBox( error );
			}
		}
		else
		{
			MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("relay_error_nolevelselected", "Please select a level.") );
		}
	}

	/// <summary>
	/// The guard plus the disabled button allow only one reset flow at a time. The flag is cleared
	/// only by BuyResetRelayFinished or BuyResetRelayCanceled.
	/// </summary>
	public void ResetButtonClicked()
	{
		if (!isWaitingForResetResponse && PurchaseConfirmationUI.Instance != null)
		{
			if (resetButton != null)
				resetButton.enabled = false;

			isWaitingForResetResponse = true;
		
			int gemCost = AccountManager.Instance.ResetRelayGemsCost;

			string tooltipHeader = LocalizationManager.Instance.GetLocalizedString("msg_reset_relay_header", "Reset Relay?");
			string tooltipDesc = string.Format(LocalizationManager.Instance.GetLocalizedString("msg_reset_relay_body", "You are about to reset relay progress, this will completely reset ALL SCORES earned today. Would you like to pay {0} gems to reset relay?"), gemCost);

			string tooltipnotes = string.Format(LocalizationManager.Instance.GetLocalizedString("msg_reset_relay_count", "You have reset relay {0} times."), AccountManager.Instance.ResetRelayBuyCount);

			// BuyResetRelayStarted receives the confirmation UI's server callback and passes it to
			// ClientRequests.BuyRelayReset.
			PurchaseConfirmationUI.Instance.Display(tooltipHeader, tooltipDesc, tooltipnotes, gemCost, BuyResetRelayStarted, BuyResetRelayFinished, BuyResetRelayCanceled); 
		}
	}
	
	public void BuyResetRelayStarted(ClientRequests.WwwRequestArrivedOrTimedOut serverCallback)
	{
		ClientRequests.Instance.BuyRelayReset( serverCallback );
	}
	
	/// <summary>
	/// Re-enables the button whether or not the request succeeded.
	/// </summary>
	public void BuyResetRelayFinished(WWW request, float timer)
	{
		isWaitingForResetResponse = false;

		if ( resetButton != null )
			resetButton.enabled = true;

		//classic validation
		if(ClientRequests.DidRequestError(request, timer, "BuyRelayReset"))
		{	
			int gemCost = AccountManager.Instance.ResetRelayGemsCost;
			
			if ( gemCost > AccountManager.Instance.PremiumMoney )
			{
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_reset_relay_gems", "Not enough gems to reset relay."), null, true );
				Analytics.LogAnalytic("Errors", "Type", "InsufficientGemsFailed");
			}
			else
			{
				MenuUIManager.Instance.ShowMsgBox( LocalizationManager.Instance.GetLocalizedString("msg_failed_reset_relay", "Failed to reset relay.") );
			}

			return;
		}

		// On success, the account state is reloaded from the JSON response body.
		AccountManager.Instance.FromJSON(new JSONObject(request.text));
	}
	
	public void BuyResetRelayCanceled()
	{
		isWaitingForResetResponse = false;
		
		if ( resetButton != null )
			resetButton.enabled = true;
	}
}
