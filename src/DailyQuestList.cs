/*
 * Lists the current quests, or the achievements when achievementMode is set, with completed ones
 * ahead of the rest. InitListEntry hands each row its quest by index.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyQuestList : ListBase
{
	public bool achievementMode = false;
	
	private List<DailyQuests.BaseQuest> questList = new List<DailyQuests.BaseQuest>();

	public override int ListEntryCount
	{
		get { return questList.Count; }
	}

	public void UpdateList(bool achievementModeIn)
	{
		achievementMode = achievementModeIn;
		List<DailyQuests.BaseQuest> curQuests = !achievementMode ? DailyQuests.GetCurrentActiveQuests() : DailyQuests.GetCurrentActiveAchievements();
		questList = new List<DailyQuests.BaseQuest>();

		// Two passes keep the source order within each group. For example, A (open), B (done) and
		// C (done) display as B, C, A.
		foreach (DailyQuests.BaseQuest quest in curQuests)
		{
			if (quest.IsCompleted()) { questList.Add(quest); };
		}

		foreach (DailyQuests.BaseQuest quest in curQuests)
		{
			if (!quest.IsCompleted()) { questList.Add(quest); };
		}

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		((DailyQuestListItem)listEntry).Init(questList[index]);
	}
}
