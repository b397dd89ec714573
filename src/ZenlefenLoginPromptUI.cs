using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window "ZenlefenLoginPrompt": signs in with a Zenlefen login and password. The server links the
/// login to this device's account, or, when the login already belongs to an account, connects the
/// device to that account; its reply then carries the account to load.
/// </summary>
public class ZenlefenLoginPromptUI : BaseWindow
{
	public InputField userInput;
	public InputField passwordInput;
	public Text errorText;

	public override void UpdateDisplay(string sceneKey)
	{
		if (errorText != null)
		{
			errorText.text = string.Empty;
		}
		base.UpdateDisplay(sceneKey);
	}

	public void HandleLoginClick()
	{
		string user = userInput != null ? userInput.text.Trim() : string.Empty;
		string password = passwordInput != null ? passwordInput.text : string.Empty;
		if (user.Length == 0 || password.Length == 0)
		{
			if (errorText != null)
			{
				errorText.text = LocalizationManager.Instance.GetLocalizedString("msg_zenlefen_enter_login", "Enter your login and password.");
			}
			return;
		}

		ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("loading", string.Empty), 3f);
		ClientRequests.Instance.AttachDeviceByZenleFenLogin(AttachDeviceByZenleFenLoginCallback, user, HashPassword(password), AccountManager.Instance.AccountID);
	}

	public void HandleCancelClick()
	{
		OnClose();
	}

	/// <summary>
	/// The password leaves the device only as its SHA-256 hash, in lowercase hex.
	/// </summary>
	protected static string HashPassword(string password)
	{
		using (SHA256 sha = SHA256.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}

	/// <summary>
	/// The reply holds UserAccountID, UserAccountName (Base64) and the account ("User"), as for the
	/// other device attachments.
	/// </summary>
	public void AttachDeviceByZenleFenLoginCallback(WWW request, float timer)
	{
		ModeManager.Instance.HideWaitingBox();
		if (ClientRequests.DidRequestError(request, timer, "AttachDeviceByZenleFenLogin"))
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_zenlefen_login_failed", "Zenlefen login failed."));
			Analytics.LogAnalytic("Errors", "Type", "ZenlefenFailed");
			return;
		}

		JSONObject result = new JSONObject(request.text, false);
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
		OnClose();
	}
}
