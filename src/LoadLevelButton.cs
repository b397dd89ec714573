/*
 * Starts the level described by this object's LevelMeta, first fetching an opponent's replay when
 * challenge mode is on. OnTouch plays the click sound and calls HandleButtonClick, which notifies
 * listeners and then either loads directly or requests the replay. ReplayDataCallback stores the
 * ghost data and stats, then loads the level whether or not the request failed.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class LoadLevelButton : ButtonBase
{
	public delegate void OnLoadLevelClicked();
	public event OnLoadLevelClicked onLoadLevelClicked;

	protected LevelMeta levelMeta;

	protected override void Start()
	{
		base.Start();
		levelMeta = GetComponent<LevelMeta>();
	}

	public override void OnTouch()
	{
		base.OnTouch();

		if (!disableSound && SoundManager.Instance != null && ClickSound != null)
		{
			SoundManager.Instance.PlayPooledCue(ClickSound);
		}

		HandleButtonClick();
	}

	public void HandleButtonClick()
	{
		if (onLoadLevelClicked != null)
		{
			onLoadLevelClicked();
		}

		if (AccountManager.Instance.ChallengeMode)
		{
			AccountManager.Instance.ChallengeLevelKey = levelMeta.levelKey;

			// A null key, meaning this LevelMeta names no level, shows a message instead of
			// requesting a replay.
			if (AccountManager.Instance.ChallengeLevelKey != null)
			{
				string levelKey = AccountManager.Instance.ChallengeLevelKey;
				long opponentId = AccountManager.Instance.ChallengeOpponentID;

				// The old ghost file is deleted before the request, so a failed fetch leaves no
				// earlier opponent's ghost behind.
				File.Delete(Level.GetChallengeGhostModeFilename());

				ClientRequests.Instance.GetReplayData(ReplayDataCallback, opponentId, levelKey);
			}
			else
			{
				MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_level_first", string.Empty));
				Analytics.LogAnalytic("Errors", new object[] { "Type", "SelectLevelFirst" });
			}
		}
		else
		{
			levelMeta.LoadLevel();
		}
	}

	private void ReplayDataCallback(WWW request, float timer)
	{
		JSONObject replayData;
		// On failure, challenge stats are cleared and challenge mode is switched off, so the level
		// loaded below plays as a normal game.
		if (ClientRequests.DidRequestError(request, timer, "GetReplayData"))
		{
			replayData = null;
			Debug.LogError("ERROR: GetReplayData failed, could not fetch replay data!");
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_not_fetch_replay", string.Empty));
			Analytics.LogAnalytic("Errors", new object[] { "Type", "GetReplayFailed" });
			AccountManager.Instance.ClearChallengerScoreStats();
			AccountManager.Instance.ChallengeMode = false;
		}
		else
		{
			replayData = new JSONObject(request.text);

			// The base64 ghostData field is decoded, and FileMode.Create replaces any existing
			// file with it.
			byte[] byteData = System.Convert.FromBase64String(replayData.GetField("ghostData").str);
			Stream fs = new FileStream(Level.GetChallengeGhostModeFilename(), FileMode.Create, FileAccess.Write, FileShare.None); 
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(byteData);
			bw.Flush();
			bw.Close();
			// Stats are cleared before being set, so nothing from an earlier challenge carries
			// over.
			AccountManager.Instance.ClearChallengerScoreStats(); 
			AccountManager.Instance.SetChallengerScoreStats(replayData, byteData);
			AccountManager.Instance.ChallengeMode = true;
		}
		levelMeta.LoadLevel();
	}
}
