/*
 * Fills in one mission row: its name, a lock state and a hint naming the prerequisite mission. The
 * go button opens either the difficulty picker or the mission preview for that level.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampaignSourceUI : MonoBehaviour
{
	public Text missionName;
	public Button goButton;
	public GameObject lockIndicator;
	public Text lockTipText;

	protected LevelDetails level;

	//****************************************************************	
	public void Init(LevelDetails lvl)
	{
		level = lvl;

		missionName.text = level.displayName;

		int unused_int;
		bool unused_bool;
		LevelMeta.AvailabilityCode code = (LevelMeta.AvailabilityCode)LevelMeta.CheckLevelAvailability(level, out unused_int, out unused_bool, AccountManager.Instance.Arduousness);

		// Only the PrereqNotMet code counts as locked; every other availability code leaves the go
		// button visible.
		bool isLocked = (code == LevelMeta.AvailabilityCode.PrereqNotMet);

		lockIndicator.SetActive(isLocked);
		// The hint text is set whether or not the row is locked. If the prerequisite lookup fails,
		// the text keeps whatever it held before.
		LevelDetails prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
		if (prereqLevel != null)
		{
			// A prerequisite named "Zone 2: The Caves" gives the hint "Zone 2". A name without a
			// colon is used whole.
			string[] levelStrings = prereqLevel.displayName.Split(':');
			if (levelStrings.Length >= 2)
			{
				lockTipText.text = levelStrings[0];
			}
			else
			{
				lockTipText.text = prereqLevel.displayName;
			}
		}

		goButton.gameObject.SetActive(!isLocked);
	}

	//****************************************************************	
	public void OnGoButtonClick()
	{
		// Set challenge mode off, we're not starting from zone select now
		AccountManager.Instance.ChallengeMode = false;

		LevelLoader.ZoneDetails zone = LevelLoader.GetZoneDetailsFromLevel(level);

		// The zone and level keys are stored as scene variables before the window opens, so the
		// pushed window can read which mission to show.
		UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewZoneKey", zone.name);
		UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewLevelKey", level.key);

		if (level.selectableArduousness)
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow");
		else
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "MissionPreview");
	}
}
