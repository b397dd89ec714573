using UnityEngine;
using System;
using System.Text;

/// <summary>
/// Offers the accounts the server found for a social identity, one at a time. Yes connects this
/// device to that account; after the last no, a device with no account asks the server for a new
/// one.
/// </summary>
public static class VerifyLogin
{
	public enum SocialSystem
	{
		GOOGLEPLAY,
	}

	static JSONObject accounts;
	static int accountIndex;
	static long pendingAccountID;
	static string pendingAccountName;

	/// <summary>
	/// altAccounts is a list (array or object) of {UserAccountID, UserAccountName (Base64)}. Google
	/// Play is the only social system that offers accounts.
	/// </summary>
	public static void IterateThroughOldAccountsForNewUser(JSONObject altAccounts, SocialSystem system)
	{
		accounts = altAccounts;
		accountIndex = 0;
		AskAboutNextAccount();
	}

	static void AskAboutNextAccount()
	{
		while (accounts != null && accounts.list != null && accountIndex < accounts.list.Count)
		{
			JSONObject userJSON = accounts.list[accountIndex];
			accountIndex++;

			long userAccountID = JsonUtils.GetFieldLongFromJSON(userJSON, "UserAccountID");
			string userAccountName = JsonUtils.GetFieldEncodedStringFromJSON(userJSON, "UserAccountName");
			if (userAccountID == 0L || userAccountName == null)
			{
				continue;
			}
			if (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED && userAccountID == AccountManager.Instance.AccountID)
			{
				continue;
			}

			pendingAccountID = userAccountID;
			pendingAccountName = userAccountName;
			string message = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_connect_account", string.Empty, userAccountName);
			MenuUIManager.Instance.ShowYesNoBox(message, ConnectToPendingAccount, AskAboutNextAccount);
			return;
		}

		accounts = null;
		if (AccountManager.Instance.State != AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
		{
			// None chosen: the server makes a new account for this device.
			ClientRequests.Instance.ServerUpdateRequest(AccountManager.Instance.GetServerUpdateCallback, false);
		}
	}

	/// <summary>
	/// Connecting needs a signed-in Google Play player; without one the sign-in failure is shown
	/// and the name prompt stays open.
	/// </summary>
	static void ConnectToPendingAccount()
	{
		if (SocialGooglePlay.Instance == null || SocialGooglePlay.Instance.playerInfo == null)
		{
			GoogleLoginFailed();
			return;
		}
		ClientRequests.Instance.ConnectDeviceByGoogle(ConnectDeviceCallback, pendingAccountID);
	}

	static void GoogleLoginFailed()
	{
		if (MenuUIManager.Instance != null)
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_google_login_failed"));
			Analytics.LogAnalytic("Errors", "Type", "GooglePlayFailed");
		}
	}

	/// <summary>
	/// The reply holds UserAccountID and the account ("User"); without "User" a ServerUpdate loads
	/// the account.
	/// </summary>
	static void ConnectDeviceCallback(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "ConnectDeviceByGoogle"))
		{
			GoogleLoginFailed();
			return;
		}

		JSONObject result = new JSONObject(request.text, false);
		if (!result.HasField("UserAccountName") && pendingAccountName != null)
		{
			result.AddField("UserAccountName", Convert.ToBase64String(Encoding.UTF8.GetBytes(pendingAccountName)));
		}
		pendingAccountName = null;

		if (AccountManager.Instance.SetAccountInfo(result))
		{
			JSONObject user = result.GetField("User");
			if (user != null)
			{
				AccountManager.Instance.FromJSON(user);
			}
			else
			{
				ClientRequests.Instance.ServerUpdateRequest(AccountManager.Instance.GetServerUpdateCallback, true);
			}
		}
	}
}
