/*
 * Runs the settings window: audio toggles and volume sliders, the account name, one text popup
 * shared by renaming and promo code redemption, account reset, and links to other windows.
 * UpdateDisplay fills every control from the managers and registers for name changes, which
 * OnDestroy unregisters. popupMode decides what the popup's confirm does: a valid new name goes to
 * a confirmation window through pushed variables, while a code goes to the server and
 * RedeemCodeCallback shows the outcome. Each audio change is saved to the account cookie as soon
 * as it is made.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SettingsPageUI : BaseWindow {

	public Toggle musicToggle = null;
	public Toggle soundToggle = null;
	public Slider musicVolumeSlider = null;
	public Slider soundVolumeSlider = null;
	public InputField newUserNameInput = null;
	public Button IosGameCenterButton = null;
	public Button googlePlayButton = null;
	public GameObject ChangeNamePopup = null;
	public Text currentUserNameText = null;
	public Text changeNameCostText = null;
	public Graphic changeNameCostParent = null;
	public Text popupLabel = null;
	public Text iosHelpLabel = null;
	public Text androidHelpLabel = null;
	public VoicePackList voicePackList = null;
	public Button changeNameConfirmButton = null;

	protected enum SettingsPopupMode
	{
		CHANGE_USERNAME,
		REDEEM_CODE,
	}
	protected SettingsPopupMode popupMode = SettingsPopupMode.CHANGE_USERNAME;

	protected int lastTouchCount = -1;

	public override void UpdateDisplay(string sceneKey)
	{
		// Platform-specific sign-in buttons and help labels are hidden on every other platform.
		if(Application.platform != RuntimePlatform.IPhonePlayer)
		{
			if(IosGameCenterButton != null)
				IosGameCenterButton.gameObject.SetActive(false);
			if(iosHelpLabel != null)
				iosHelpLabel.gameObject.SetActive(false);
		}
		if(Application.platform != RuntimePlatform.Android)
		{
			if(googlePlayButton != null)
				googlePlayButton.gameObject.SetActive(false);
			if(androidHelpLabel != null)
				androidHelpLabel.gameObject.SetActive(false);
		}
		base.UpdateDisplay(sceneKey);

		AccountManager.Instance.AddAccountUserNameChangedCallback(OnAccountNameChanged);

		// A toggle that is on means muted, so it follows a volume of zero or less.
		musicToggle.isOn = MusicManager.MusicVolume <= 0;
		soundToggle.isOn = SoundManager.SoundVolume <= 0;
		musicVolumeSlider.value = MusicManager.MusicVolume;
		soundVolumeSlider.value = SoundManager.SoundVolume;
		SetAccountName();
		ChangeNamePopup.SetActive(false);

		int changeCost = AccountManager.Instance.UpdateUserNameGemsCost;
		if(changeNameCostParent != null)
			changeNameCostParent.gameObject.SetActive(changeCost > 0);
		if(changeNameCostText != null)
			changeNameCostText.text = LocalizationManager.Instance.FormatNumber(changeCost);

		if(voicePackList != null)
			voicePackList.UpdateList();
	}

	public override void OnClose ()
	{
		base.OnClose ();
		// Closing through this override also asks ClientRequests to update the global equipped
		// state.
		ClientRequests.Instance.UpdateGlobalEquipped();
	}

	public override void OnBackButton()
	{
		// Back closes the popup if it is open; otherwise it calls the base close directly, which
		// doesn't include the extra request in this class's OnClose.
		if(ChangeNamePopup.activeInHierarchy)
		{
			HandleHideChangeName ();
		} else 
		{
			base.OnClose ();
		}
	}

	public void HandleFacebookClick()
	{
		SocialFacebook.Instance.FacebookLogin();
		OnClose();
	}

	public void HandleZenlefenClick()
	{
		OpenOther("ZenlefenLoginPrompt");
	}

	public void HandleGooglePlayClick()
	{
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "GoogleSubMenu");
	}
	
	public void HandleGameCenterClick()
	{
		AccountManager.Instance.CheckForIosGameCenterSaves();
		OnClose();
	}

	public void SetAccountName()
	{
		if(newUserNameInput != null && AccountManager.Instance.AccountName != null)
		{
			// Temporary users get an empty input and a localized placeholder label instead of
			// their account name.
			if(AccountManager.Instance.TemporaryUser)
			{
				newUserNameInput.text = string.Empty;
			}
			else
			{
				newUserNameInput.text = AccountManager.Instance.AccountName;
			}
		}
		if(currentUserNameText != null && AccountManager.Instance.AccountName != null)
		{
			if(AccountManager.Instance.TemporaryUser)
			{
				currentUserNameText.text = LocalizationManager.Instance.GetLocalizedString("msg_username_temporary", "[TEMPORARY]");
			}
			else
			{
				currentUserNameText.text = AccountManager.Instance.AccountName;
			}
		}
	}

	public void OnAccountNameChanged()
	{
		SetAccountName();
		HandleHideChangeName();
	}

	public void OnMusicToggleValueChanged(bool newValue)
	{
		// The toggle's own state is read rather than newValue, then the slider shows the volume
		// that muting leaves.
		MusicManager.SetMuted(musicToggle.isOn);
		AccountManager.Instance.SaveCookie();
		musicVolumeSlider.value = MusicManager.MusicVolume;
	}

	public void OnSoundFxToggleValueChanged(bool newValue)
	{
		SoundManager.SetMuted(soundToggle.isOn);
		AccountManager.Instance.SaveCookie();
		soundVolumeSlider.value = SoundManager.SoundVolume;
	}

	public void OnSoundFxVolumeValueChanged()
	{
		SoundManager.SoundVolume = soundVolumeSlider.value;
		AccountManager.Instance.SaveCookie();
		// Dragging the volume to zero turns the mute toggle on, keeping both controls in step.
		soundToggle.isOn = SoundManager.SoundVolume <= 0;
	}

	public void OnMusicVolumeValueChanged()
	{
		MusicManager.MusicVolume = musicVolumeSlider.value;
		AccountManager.Instance.SaveCookie();
		musicToggle.isOn = MusicManager.MusicVolume <= 0;
	}

	public void HandleResetAccountClick()
	{
		MenuUIManager.Instance.ShowYesNoBox(LocalizationManager.Instance.
			GetLocalizedString("msg_sure_reset", 
				"Are you sure you want to reset your account? This cannot be reversed!"),
			HandleResetAccountConfirm, HandleResetAccountCancel);
	}

	private void HandleResetAccountConfirm()
	{
		// OnAccountReset is registered before the reset request so it catches the reload, and it
		// removes itself so it runs once.
		AccountManager.Instance.AddAccountLoadedCallback(OnAccountReset, false);
		TutorialManager.ResetTutorialShown();
		ClientRequests.Instance.ResetAccount();
	}

	private void OnAccountReset()
	{
		AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountReset);
		MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.
			GetLocalizedString("msg_account_reset", string.Empty), OnAccountResetAcknowledged, false);
	}

	private void OnAccountResetAcknowledged()
	{
		// Closed first: ReLaunch destroys the UIStateManager that closing pops.
		OnClose();
		LevelLoader.ReLaunch();
	}

	public void OnCreditsClick()
	{
		OpenOther("Credits");
	}

	private void HandleResetAccountCancel()
	{

	}

	public void HandleReportBugClick()
	{
		OpenOther("BugReport");
	}

	public void HandleSelectLanguageClick()
	{
		OnClose();
	}


	protected override void OnDestroy()
	{
		AccountManager.Instance.RemoveAccountUserNameChangedCallback(OnAccountNameChanged);
		base.OnDestroy();
	}

	public void HandleShowChangeName()
	{
		// Renaming is offered only when the premium currency covers the rename cost; otherwise a
		// message explains why.
		if(AccountManager.Instance.PremiumMoney >= AccountManager.Instance.UpdateUserNameGemsCost)
		{
			popupMode = SettingsPopupMode.CHANGE_USERNAME;
			if(popupLabel != null)
				popupLabel.text = LocalizationManager.Instance.GetLocalizedString("input_username", "Input New Username");
			SetAccountName();
			ChangeNamePopup.SetActive(true);
		}
		else
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_account_rename_gems", "You need more gems to rename your account."), null, true);
		}
	}

	public void HandleHideChangeName()
	{
		ChangeNamePopup.SetActive(false);
	}

	public void HandleShowRedeemCode()
	{
		// Setting popupMode makes the shared confirm button redeem a code instead of renaming.
		popupMode = SettingsPopupMode.REDEEM_CODE;
		if(popupLabel != null)
			popupLabel.text = LocalizationManager.Instance.GetLocalizedString("redeem_promocode", "Input Promo Code");
		if(newUserNameInput != null)
			newUserNameInput.text = string.Empty;
		ChangeNamePopup.SetActive(true);
	}

	public void HandleViewHelpClick()
	{
		Application.OpenURL("http://www.game-support.example/support/");
	}

	public void HandleViewLegalClick()
	{
		Application.OpenURL("http://www.game-studio.example/legal");
	}

	public static bool ValidateNewNameAgainstBlacklistCharacters(string newName)
	{
		// A name passes only if non-empty and free of ^, ' and backslash; a failure already shows
		// a message and logs an analytics error, so callers need only the result.
		if(newName.Length > 0 && !newName.Contains("^") &&
		   !newName.Contains("'") && !newName.Contains("\\"))
			return true;
		
		MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("bad_user_name",string.Empty), null, false);
		Analytics.LogAnalytic("Errors", "Type", "UserRenameFailed");
		return false;
	}

	public void HandleChangeUsernameClick()
	{
		if(popupMode == SettingsPopupMode.CHANGE_USERNAME)
		{
			string newName = newUserNameInput.text;
			
			// An unchanged name is skipped before validation, so it shows no error.
			if(newName != AccountManager.Instance.AccountName &&
			   ValidateNewNameAgainstBlacklistCharacters(newName))
			{
				// Name and cost reach the confirmation window as pushed string variables.
				PushVar("NewUserName", newName);
				PushVar("ChangeUserNameCost", AccountManager.Instance.UpdateUserNameGemsCost.ToString());
				UIStateManager.Instance.PushWindow("Menu", "ChangeNameConfirmation");
			}
		}
		else if(popupMode == SettingsPopupMode.REDEEM_CODE)
		{
			string promoCode = newUserNameInput.text;
			
			if(promoCode.Length > 0)
			{
				ClientRequests.Instance.RedeemPromoCode(promoCode, RedeemCodeCallback);
			}
		}
	}

	public void RedeemCodeCallback(WWW request, float timer)
	{
		// The popup closes whatever the result.
		HandleHideChangeName();

		if(!ClientRequests.DidRequestError(request, timer, "RedeemPromoCode"))
		{
			// On success the response is loaded into the account, and the last loot chest results
			// go as JSON to the received-item window.
			AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
			PushVar("RIPTitleKey", "redeem_promocode_title");
			PushVar("RIPChestOrReward", false.ToString());

			PushVar("RIPItems", JsonUtils.DictToJSON<int, int>(AccountManager.Instance.LastLootChestResults).ToString());
			OpenOther("ReceivedItem");
		} 
		else 
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("bad_promocode","Sorry, that code is not valid."), null, false);
			return;
		}
	}

	void Update()
	{
		// Checked every frame in both popup modes: confirm is enabled only for non-empty text that
		// differs from the account name.
		changeNameConfirmButton.interactable = (newUserNameInput.text != string.Empty) && (newUserNameInput.text != AccountManager.Instance.AccountName);
	}
}
