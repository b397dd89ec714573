/*
 * Name prompt dialog, allowed before login, that opens or closes itself from account manager
 * callbacks and sends a typed user name to the server. Init registers three callbacks. The
 * cookie-checked callback opens the dialog when the state is exactly cookie-checked and closes it
 * once the state is past that. Reaching ready-to-load or a user name change removes all three
 * callbacks and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class NamePromptDialogUI : MenuUIBase
{
    public InputField nameInput;
    public Text errorText;
	public ZenlefenLoginPromptUI zenlefenLogin;
    public Button googlePlayButton;

    public override bool IsAllowedBeforeLogin
    {
        get
        {
			return true;
        }
    }

    public override void Init()
    {
        // The Google Play button is hidden on every platform except Android.
        if (Application.platform != RuntimePlatform.Android)
        {
            if (googlePlayButton != null)
            {
                googlePlayButton.gameObject.SetActive(false);
            }
        }

        base.Init();

        AccountManager.Instance.AddAccountCookieCheckedCallback(new OnAccount(OnAccountCookieChecked));
        AccountManager.Instance.AddAccountReadyToLoadCallback(new OnAccount(OnAccountReadyToLoad));
        AccountManager.Instance.AddAccountUserNameChangedCallback(new OnAccount(OnAccountReadyToLoad));
    }

    private void OnAccountReadyToLoad()
    {
        AccountManager.Instance.RemoveAccountCookieCheckedCallback(new OnAccount(OnAccountCookieChecked));
        AccountManager.Instance.RemoveAccountReadyToLoadCallback(new OnAccount(OnAccountReadyToLoad));
        AccountManager.Instance.RemoveAccountUserNameChangedCallback(new OnAccount(OnAccountReadyToLoad));
        Close();
    }

    private void OnAccountCookieChecked()
    {
        // Calls that arrive before the cookie check finishes are ignored, and the registration
        // stays in place for a later call.
        if (AccountManager.Instance.State < AccountManager.AccountManagerState.ACCOUNTMGR_STATE_COOKIE_CHECKED)
        {
            return;
        }
        AccountManager.Instance.RemoveAccountCookieCheckedCallback(new OnAccount(OnAccountCookieChecked));

        if (AccountManager.Instance.State > AccountManager.AccountManagerState.ACCOUNTMGR_STATE_COOKIE_CHECKED)
        {
            Close();

			if (errorText != null)
			{
				errorText.gameObject.SetActive(false);
			}
		}
        else
        {
            // While the iOS Game Center check is still waiting on the server, the dialog is not
            // opened yet.
            if (SocialIosGameCenter.IsWaitingOnServer(new OnAccount(OnAccountCookieChecked)))
            {
                return;
            }

            Open();

		    if (errorText != null)
		    {
			    errorText.gameObject.SetActive(false);
		    }
        }
    }
    
    public void ClickOK()
    {
        if (nameInput != null && nameInput.text.Length > 0)
        {
            string userName = nameInput.text;
            if (SettingsPageUI.ValidateNewNameAgainstBlacklistCharacters(userName) == true)
            {
                // A name that fails the blacklist check is dropped without a message, and no
                // callback is passed, so any close comes from the user-name-changed callback
                // registered in Init.
                ClientRequests.Instance.UpdateUserName(userName, null);
            }
        }
        else
        {
            Debug.LogError("No name input field attached to fetch name from!");
        }
    }

    public void OnGUI()
    {
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Escape)
        {
            Close();
        }
    }

    public void ClickFacebook()
    {
    }

	public void ClickZenlefen()
	{
		UIStateManager.Instance.PushWindow("Menu", "ZenlefenLoginPrompt");
	}

    public void ClickGooglePlay()
    {
        SocialGooglePlay.Instance.Authenticate();
    }
}
