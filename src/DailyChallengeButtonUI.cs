/*
 * Locks or unlocks the daily challenge button every frame. It unlocks only when a display-ready
 * campaign-map event is in its time window and its prerequisite level has been played. When locked
 * it shows the prerequisite's name as a tip. Clicking pushes event-filter scene variables and
 * opens the DailyEvents window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyChallengeButtonUI : MonoBehaviour
{
	private void CheckForActiveDailyChallenges()
	{
		this.prereqLevelKey = null;
		this.lvlD = null;
		this.prereqlvlD = null;
		this.weHaveActiveDailyChallenges = false;
		// The prerequisite is taken from the first campaign event whose level resolves, and that
		// same prerequisite is checked for every later event; the scan stops at the first active
		// one.
		List<EventManager.DisplayEvent> displayReadyEvents = EventManager.GetDisplayReadyEvents(EventManager.NUM_DAYS_TO_DISPLAY_EVENT_EARLY);
		foreach (EventManager.DisplayEvent evt in displayReadyEvents)
		{
			if (evt.eventType == EventManager.EventMode.CAMPAIGN_MAP)
			{
				this.lvlD = LevelLoader.GetLevelDetailsByKey(evt.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
				if (evt.levelKey != null && this.lvlD != null && this.prereqlvlD == null)
				{
					this.prereqLevelKey = this.lvlD.prereqKey;
					this.prereqlvlD = LevelLoader.GetLevelDetailsByKey(this.prereqLevelKey, AccountManager.LevelDifficulty.MAX_DIFF);
				}
				if (evt.IsInTimeWindow() && AccountManager.Instance.HasUserPlayedLevel(this.prereqLevelKey))
				{
					this.weHaveActiveDailyChallenges = true;
					break;
				}
			}
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
		// The scan repeats every frame, so the lock state follows the event time windows with no
		// other trigger.
		this.CheckForActiveDailyChallenges();
		this.lockedTipText.text = string.Empty;
		if (this.weHaveActiveDailyChallenges)
		{
			if (this.myButtonImage != null)
			{
				this.myButtonImage.color = this.unlockColor;
				this.myButtonImage.material = null;
			}
			this.lockedIndicator.gameObject.SetActive(false);
		}
		else
		{
			if (this.myButtonImage != null)
			{
				this.myButtonImage.color = this.lockColor;
				this.myButtonImage.material = this.lockedMaterial;
			}
			if (this.lockedTipText != null && this.prereqlvlD != null)
			{
				// Only text before the first colon is shown when the name has one, so "Zone 2:
				// Ridge" shows "Zone 2".
				string[] nameParts = this.prereqlvlD.displayName.Split(new char[]
				{
					':'
				});
				if (nameParts.Length >= 2)
				{
					this.lockedTipText.text = nameParts[0];
				}
				else
				{
					this.lockedTipText.text = this.prereqlvlD.displayName;
				}
			}
			this.lockedIndicator.gameObject.SetActive(true);
		}
	}

	public void OnDailyChallengeClick()
	{
		// The three scene variables are pushed before the DailyEvents window is pushed.
		UIStateManager.Instance.PushCurrentSceneVar("EventFilterTypes", "CAMPAIGN_MAP");
		UIStateManager.Instance.PushCurrentSceneVar("EventCookieKey", "DailyChallengesVisit");
		UIStateManager.Instance.PushCurrentSceneVar("EventHeaderTitleKey", "key_daily_challenges");
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DailyEvents");
	}

	public Button myButton;

	public Text myButtonTitle;

	public Image myButtonImage;

	public Color lockColor = Color.grey;

	public Color unlockColor = Color.white;

	public Material lockedMaterial;

	public RectTransform lockedIndicator;

	public Text lockedTipText;

	protected bool weHaveActiveDailyChallenges;

	protected string prereqLevelKey;

	protected LevelDetails lvlD;

	protected LevelDetails prereqlvlD;
}
