/*
 * Holds the daily reward records and gives each row its record through the Item setter, which
 * redraws that row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyRewardList : ListBase
{
	public List<DailyRewardRecord> dailyRewardList = new List<DailyRewardRecord>();

	public override int ListEntryCount
	{
		get { return dailyRewardList.Count; }
	}

	public void UpdateList(List<DailyRewardRecord> dailyRewards)
	{
		// Copies the input, so later changes to the caller's list do not alter the rows until
		// UpdateList runs again.
		dailyRewardList = new List<DailyRewardRecord>(dailyRewards);
		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		((DailyRewardListItem)listEntry).Item = dailyRewardList[index];
	}
}
