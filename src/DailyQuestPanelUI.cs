/*
 * Window showing either daily quests or achievements, chosen by the DQPAchievementMode UI state.
 * UpdateDisplay reads that mode, subscribes to DailyQuests events, sets the header and flags the
 * list for a rebuild. Update then performs the rebuild and shows a localized placeholder when
 * nothing is active. When a claim starts, the panel prepares the RIP variables and opens the
 * ReceivedItem window; a successful claim adds the loot results. OnClose and OnDestroy both drop
 * the subscriptions.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


public class DailyQuestPanelUI : BaseWindow
{
	public Text headerText;
	public string questsHeaderTextKey;
	public string achievementsHeaderTextKey;
	public DailyQuestList dailyQuestList;
	public Text noneText;
	
	protected bool achievementMode = false;

	protected bool dailyQuestListNeedsUpdate = false;

	public void FetchData(string sceneKey)
	{
		Dictionary<string, string> stateDict = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		string achievementModeStr = "false";
		// A missing key leaves the string null, so bool.TryParse fails and sets achievementMode to
		// false; any text other than true or false does the same.
		stateDict.TryGetValue("DQPAchievementMode", out achievementModeStr);
		achievementMode = false;
		bool.TryParse(achievementModeStr, out achievementMode);
	}

	public override void OnClose()
	{
		DailyQuests.OnDailyQuestFailure -= OnDailyQuestFailure;
		DailyQuests.OnDailyQuestSuccess -= OnDailyQuestSuccess;
		DailyQuests.OnDailyQuestStartClaim -= OnDailyQuestStartClaim;
		DailyQuests.OnQuestGoButtonPressed -= QuestGo;

		base.OnClose();
	}

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		if (!editorMode)
		{
			dailyQuestList.Init();
		}
		base.Init(f, w, editorMode);
	}

	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);

		// Each handler is removed before it is added, so repeated UpdateDisplay calls never stack
		// duplicate handlers.
		DailyQuests.OnDailyQuestFailure -= OnDailyQuestFailure;
		DailyQuests.OnDailyQuestFailure += OnDailyQuestFailure;
		DailyQuests.OnDailyQuestSuccess -= OnDailyQuestSuccess;
		DailyQuests.OnDailyQuestSuccess += OnDailyQuestSuccess;
		DailyQuests.OnDailyQuestStartClaim -= OnDailyQuestStartClaim;
		DailyQuests.OnDailyQuestStartClaim += OnDailyQuestStartClaim;
		DailyQuests.OnQuestGoButtonPressed -= QuestGo;
		DailyQuests.OnQuestGoButtonPressed += QuestGo;

		headerText.text = LocalizationManager.Instance.GetLocalizedString(
			!achievementMode ? questsHeaderTextKey : achievementsHeaderTextKey,
			!achievementMode ? "Daily Quests" : "Achievements");
		
		base.UpdateDisplay(sceneKey);

		// The list rebuild is deferred to the next Update rather than done here.
		dailyQuestListNeedsUpdate = true;
	}

	void Update()
	{
		if (dailyQuestListNeedsUpdate)
		{
			dailyQuestList.UpdateList(achievementMode);
			dailyQuestListNeedsUpdate = false;

			List<DailyQuests.BaseQuest> curQuests;
			if (achievementMode)
			{
				curQuests = DailyQuests.GetCurrentActiveAchievements();
			}
			else
			{
				curQuests = DailyQuests.GetCurrentActiveQuests();
			}
			// This checks the same source the list was built from, so the placeholder shows
			// exactly when the list is empty.
			if (curQuests.Count <= 0)
			{
				if (achievementMode)
				{
					noneText.text = LocalizationManager.Instance.GetLocalizedString("msg_no_achievement", "No Achievements right now!");
				}
				else
				{
					noneText.text = LocalizationManager.Instance.GetLocalizedString("msg_no_quest", "No Quests right now!");
				}
				noneText.gameObject.SetActive(true);
			}
			else
			{
				noneText.gameObject.SetActive(false);
			}
		}
	}

	protected override void OnDestroy()
	{
		DailyQuests.OnDailyQuestFailure -= OnDailyQuestFailure;
		DailyQuests.OnDailyQuestSuccess -= OnDailyQuestSuccess;
		DailyQuests.OnDailyQuestStartClaim -= OnDailyQuestStartClaim;
		DailyQuests.OnQuestGoButtonPressed -= QuestGo;

		base.OnDestroy();
	}

	private void OnDailyQuestSuccess()
	{
		PushVar("RIPItems", JsonUtils.DictToJSON(AccountManager.Instance.LastLootChestResults).ToString());
	}

	private void OnDailyQuestFailure()
	{
	}

    /// <summary>
    /// Old RIP values are popped first so values from an earlier claim do not carry over. RIPItems
    /// is pushed later by OnDailyQuestSuccess.
    /// </summary>
    private void OnDailyQuestStartClaim() {
        PopVar("RIPTitleKey");
        PopVar("RIPChestOrReward");
        PopVar("RIPItems");
        if (achievementMode) {
            PushVar("RIPTitleKey", "achievement_reward_title");
        } else {
            PushVar("RIPTitleKey", "daily_quest_reward_title");
        }
        PushVar("RIPChestOrReward", false.ToString());
        OpenOther("ReceivedItem");
    }

	public void QuestGo(DailyQuests.BaseQuest quest)
	{
		// Closes only when this panel is the top window.
		if (IsTopWindow())
		{
			OnClose();
		}
	}
}
