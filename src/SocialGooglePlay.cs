using UnityEngine;
using PlayGames;

/// <summary>
/// Google Play Games sign-in. A silent sign-in starts as soon as the component is added; until it
/// ends, AccountManager holds back the first ServerUpdate of a device with no account, so the
/// server can be told the Google identity. Where sign-in is unavailable it fails at once, with
/// anErrorHasOccured set, and the update goes out without it.
/// </summary>
public class SocialGooglePlay : MonoBehaviour
{
	public static SocialGooglePlay Instance { get; protected set; }

	/// <summary>
	/// The signed-in player; null while not signed in.
	/// </summary>
	[System.NonSerialized]
	public PlayGamesPlayer playerInfo;
	public string authToken;
	public bool anErrorHasOccured;

	protected bool authenticating;

	void Awake()
	{
		Instance = this;
		Authenticate();
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public void Authenticate()
	{
		if (playerInfo != null || authenticating)
		{
			return;
		}
		authenticating = true;
		anErrorHasOccured = false;
		PlayGamesSignIn.Authenticate(OnSignedIn, OnSignInFailed);
	}

	protected void OnSignedIn(PlayGamesPlayer player, string token)
	{
		authenticating = false;
		playerInfo = player;
		authToken = token;
	}

	protected void OnSignInFailed(string reason)
	{
		authenticating = false;
		anErrorHasOccured = true;
		Debug.Log("Google Play sign-in failed: " + reason);
	}

	/// <summary>
	/// {"GoogleID", "AuthToken"} for the server, or null while not signed in.
	/// </summary>
	public JSONObject GetGooglePlayVerificationInfo()
	{
		if (playerInfo == null)
		{
			return null;
		}

		JSONObject info = new JSONObject(JSONObject.Type.OBJECT);
		info.AddField("GoogleID", playerInfo.playerId);
		info.AddField("AuthToken", authToken);
		return info;
	}

	/// <summary>
	/// Asks the server for other accounts saved under this Google identity and offers each one.
	/// Not signed in, it starts a sign-in instead.
	/// </summary>
	public void CheckForAlternateSaves()
	{
		if (playerInfo == null)
		{
			Authenticate();
			return;
		}
		ClientRequests.Instance.CheckForAlternateGoogleSaves(CheckForAlternateSavesCallback);
	}

	protected void CheckForAlternateSavesCallback(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "CheckForAlternateGoogleSaves"))
		{
			if (MenuUIManager.Instance != null)
			{
				MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_google_login_failed"));
			}
			return;
		}
		VerifyLogin.IterateThroughOldAccountsForNewUser(new JSONObject(request.text, false), VerifyLogin.SocialSystem.GOOGLEPLAY);
	}
}
