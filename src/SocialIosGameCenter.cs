using UnityEngine;
using GameCenter;

/// <summary>
/// iOS Game Center sign-in. While it is under way the first-run name prompt waits; the callbacks
/// it was given run when it ends.
/// </summary>
public static class SocialIosGameCenter
{
	static bool waitingOnServer;
	static OnAccount onFinished;

	public static void StartIosGameCenter()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
		{
			return;
		}
		waitingOnServer = true;
		GameCenterService.Authenticate(OnAuthenticated);
	}

	static void OnAuthenticated(bool authenticated)
	{
		if (authenticated && AccountManager.Instance != null)
		{
			AccountManager.Instance.CheckForIosGameCenterSaves();
		}
		FinishIosGameCenter();
	}

	public static void FinishIosGameCenter()
	{
		waitingOnServer = false;
		OnAccount callbacks = onFinished;
		onFinished = null;
		if (callbacks != null)
		{
			callbacks();
		}
	}

	/// <summary>
	/// While Game Center is under way, keeps callback for its end and returns true.
	/// </summary>
	public static bool IsWaitingOnServer(OnAccount callback)
	{
		if (!waitingOnServer)
		{
			return false;
		}
		onFinished -= callback;
		onFinished += callback;
		return true;
	}
}
