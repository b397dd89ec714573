/*
 * Presents one daily event entry: its localized name, a live countdown to its start or end,
 * difficulty art and text for levels with selectable arduousness, and a go button. The go button
 * shows only while the event runs and the prerequisite is met. Init stores the event, level and
 * arduousness, and Update refreshes the countdown and button each frame. arduousness indexes the
 * difficulty arrays directly, but minus one is used for the level's arduousness entry and for the
 * account setting.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeSourceUI : MonoBehaviour
{
	private void Update()
	{
		this.UpdateCountdown();
		this.UpdateGoButton();
	}

	private void UpdateGoButton()
	{
		if (this.theEvent != null && this.level != null)
		{
			int playerScore;
			bool played;
			// Only the PrereqNotMet code is read; it hides the go button and shows the lock, and
			// the go button also needs the event's time window.
			LevelMeta.AvailabilityCode availabilityCode = (LevelMeta.AvailabilityCode)LevelMeta.CheckLevelAvailability(this.level, out playerScore, out played, this.arduousness);
			bool prereqNotMet = availabilityCode == LevelMeta.AvailabilityCode.PrereqNotMet;
			this.goButton.gameObject.SetActive(this.theEvent.IsInTimeWindow() && !prereqNotMet);
			this.lockIndicator.SetActive(prereqNotMet);
		}
	}

	private void UpdateCountdown()
	{
		if (this.theEvent != null && this.countdownText != null && this.countdownHeaderText != null)
		{
			// Inside the window the countdown runs to the event's end, outside it to its start.
			if (this.theEvent.IsInTimeWindow())
			{
				this.countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_active_countdown", "Event Ends:");
				this.countdownText.text = StringUtils.ToTimeString(this.theEvent.TimeTillEnding());
			}
			else
			{
				this.countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_inactive_countdown", "Event Begins:");
				this.countdownText.text = StringUtils.ToTimeString(this.theEvent.TimeTillActive());
			}
		}
	}

	public void Init(EventManager.DisplayEvent evt, LevelDetails lvl, int ard)
	{
		this.theEvent = evt;
		this.level = lvl;
		this.arduousness = ard;
		this.modeNameText.text = LocalizationManager.Instance.GetLocalizedString(this.theEvent.eventNameKey, string.Empty);
		this.UpdateCountdown();
		this.UpdateGoButton();
		this.missionLevelNonCampaign.SetActive(this.level.selectableArduousness);
		if (this.level.selectableArduousness)
		{
			// An out-of-range arduousness leaves the difficulty image and description as they
			// were.
			if (this.arduousness < this.difficultySprites.Length && this.arduousness >= 0)
			{
				Sprite sprite = this.difficultySprites[this.arduousness];
				if (sprite != null)
				{
					this.difficultyImage.gameObject.SetActive(true);
					this.difficultyImage.sprite = sprite;
				}
				else
				{
					this.difficultyImage.gameObject.SetActive(false);
				}
			}
			if (this.arduousness < this.difficultyDescriptionKeys.Length && this.arduousness >= 0)
			{
				string key = this.difficultyDescriptionKeys[this.arduousness];
				// The arduousness number is the fallback text when the key has no localization.
				this.difficultyDescription.text = LocalizationManager.Instance.GetLocalizedString(key, this.arduousness.ToString());
			}
		}
		LevelDetails levelDetails = null;
		LevelDetails.ArduousnessEntry arduousnessEntry;
		bool arduousnessEntryByIndex;
		// The prerequisite comes from the entry's override key when one exists, else from the
		// level's own prereqKey.
		if (arduousnessEntryByIndex = this.level.TryGetArduousnessEntryByIndex(this.arduousness - 1, out arduousnessEntry))
		{
			if (arduousnessEntry != null && arduousnessEntry.overridePrereqKey != null)
			{
				levelDetails = LevelLoader.GetLevelDetailsByKey(arduousnessEntry.overridePrereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
			}
			else if (this.level.prereqKey != null)
			{
				levelDetails = LevelLoader.GetLevelDetailsByKey(this.level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
			}
		}
		else
		{
			levelDetails = LevelLoader.GetLevelDetailsByKey(this.level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
		}
		if (levelDetails != null)
		{
			// Shows only the part before the first colon when the name has one.
			string[] nameParts = levelDetails.displayName.Split(new char[]
			{
				':'
			});
			if (nameParts.Length >= 2)
			{
				this.lockTipText.text = nameParts[0];
			}
			else
			{
				this.lockTipText.text = levelDetails.displayName;
			}
		}
	}

	public void OnGoButtonClick()
	{
		if (this.theEvent != null && this.level != null)
		{
			// Stores the zero-based arduousness and clears challenge mode before pushing the zone
			// and level keys for the next window.
			AccountManager.Instance.Arduousness = this.arduousness - 1;
			AccountManager.Instance.ChallengeMode = false;
			LevelLoader.ZoneDetails zoneDetailsFromLevel = LevelLoader.GetZoneDetailsFromLevel(this.level);
			UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewZoneKey", zoneDetailsFromLevel.name);
			UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewLevelKey", this.level.key);
			// Levels with selectable arduousness go to the difficulty picker first; others go
			// straight to the mission preview.
			if (this.level.selectableArduousness)
			{
				UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow");
			}
			else
			{
				UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "MissionPreview");
			}
		}
	}

	public Text modeNameText;

	public GameObject lockIndicator;

	public Text lockTipText;

	public Text countdownHeaderText;

	public Text countdownText;

	public GameObject missionLevelNonCampaign;

	public Image difficultyImage;

	public Sprite[] difficultySprites;

	public Text difficultyDescription;

	public string[] difficultyDescriptionKeys;

	public Button goButton;

	protected EventManager.DisplayEvent theEvent;

	protected LevelDetails level;

	protected int arduousness;
}
