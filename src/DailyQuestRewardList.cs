/*
 * Shows a quest's rewards as (item id, count) pairs, passing each pair to a
 * DailyQuestRewardListItem.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyQuestRewardList : ListBase
{
	private List<KeyValuePair<int, int>> rewardsList = new List<KeyValuePair<int, int>>();

	public override int ListEntryCount
	{
		get { return rewardsList.Count; }
	}


	public void UpdateList(List<KeyValuePair<int, int>> rewards)
	{
		// Keeps the caller's list itself rather than a copy, so each rebuild reads that list's
		// current contents.
		rewardsList = rewards;
		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		((DailyQuestRewardListItem)listEntry).Init(rewardsList[index].Key, rewardsList[index].Value);
	}
}
