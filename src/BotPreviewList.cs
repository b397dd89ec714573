/*
 * Builds the mission preview list of bots from a name-to-count map, merging names that resolve to
 * the same metadata entry and ordering the result by numAttacksToKill, highest first. UpdateList
 * rebuilds sortedBotEntries and then calls base.UpdateList, and InitListEntry fills each row from
 * that list by index while recording whether any row is deadly.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BotPreviewList : ListBase
{
    protected LevelDetails lvl;
    protected int botLvl;
    public bool hasDeadlyBots = false;
	List<KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData>> sortedBotEntries = new List<KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData>>();

    public override int ListEntryCount
    {
        get {
			return sortedBotEntries.Count;
		}
    }

	/// <summary>
	/// Sorts ascending by numAttacksToKill, and UpdateList then reverses the list to put the
	/// hardest bots first. List.Sort is not stable, so ties can come out in any order.
	/// </summary>
	int CompareBotEntries(KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData> first, KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData> second)
	{
		int firstNumToKill = first.Value.numAttacksToKill;
		int secondNumToKill = second.Value.numAttacksToKill;

		if (firstNumToKill > secondNumToKill)
			return 1;
		if (firstNumToKill < secondNumToKill)
			return -1;

		return 0;
	}

    /// <summary>
    /// The level's mission events are active only for the length of this call, around
    /// base.UpdateList.
    /// </summary>
    public void UpdateList(Dictionary<string, int> botStats, int botLevel, LevelDetails level = null)
    {
        if (level != null)
        {
            EventManager.ActivateMissionEvents(level.key);
        }

        lvl = level;
        // hasDeadlyBots starts over as false and is set again by InitListEntry as rows are filled.
        hasDeadlyBots = false;
        botLvl = botLevel;

        // With null stats, the previous sortedBotEntries is kept.
        if(botStats != null)
        {
            Dictionary<BotMetaData.BotMetaDataEntry, BotToolTipData> sortedBotCounts = new Dictionary<BotMetaData.BotMetaDataEntry, BotToolTipData>();
            foreach(KeyValuePair<string, int> pair in botStats)
            {
                BotMetaData.BotMetaDataEntry metaEntry = BotDatabase.botMetaData.GetEntry(pair.Key);
                if(metaEntry != null)
                {
                    // A bot's name and its aliases share one entry, so their counts add up: a name
                    // with count 2 and its alias with count 3 give one row of quantity 5. Endless
                    // levels leave the quantity at 0.
                    if (sortedBotCounts.ContainsKey(metaEntry) == false)
                    {
                        sortedBotCounts[metaEntry] = new BotToolTipData(metaEntry.name, botLvl, 0);
                    }
                    if (level == null || level.isEndless == false)
                    {
                        sortedBotCounts[metaEntry].quantity += pair.Value;
                    }
                }
                else
                {
                    Debug.LogError("BotPreviewList::UpdateList - BOt DB does not contain an entry for:|" + pair.Key + "|");
                }
            }
            sortedBotEntries = new List<KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData>>();
			foreach (KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData> pair in sortedBotCounts)
			{
                // Entries that are excluded from the preview are still counted but not listed.
                if (pair.Key.displayInMissionPreview == true)
                {
                    sortedBotEntries.Add(pair);
                }
            }
            sortedBotEntries.Sort(CompareBotEntries);
			sortedBotEntries.Reverse();
        }

        base.UpdateList();

        if (level != null)
        {
            EventManager.DeactivateMissionEvents();
        }
    }

    override protected void InitListEntry(ListItemBase listEntry, int index)
    {
        base.InitListEntry(listEntry, index);
        KeyValuePair<BotMetaData.BotMetaDataEntry, BotToolTipData> botEntry = sortedBotEntries[index];
        BotListItem botListItem = listEntry as BotListItem;
        botListItem.UpdateBotInfo(botEntry.Key.name, botLvl, botEntry.Value, lvl);
        hasDeadlyBots = hasDeadlyBots || botListItem.IsDeadly();
    }
}
