/*
 * Builds the loot results list. UpdateList keeps displayable items that pass a rarity bit mask,
 * merges duplicates into one entry with a count, and sorts the unique items. Each row then
 * receives its item and stack count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.Specialized;
using UnityEngine.UI;

public class LootList : ListBase
{
	private List<StatItemJaltaria> sortedLoot = new List<StatItemJaltaria>();
	private Dictionary<StatItemJaltaria, int> stackedLoot = new Dictionary<StatItemJaltaria,int>();

	public override int ListEntryCount
	{
	    get { return sortedLoot.Count; }
	}

	public void UpdateList(List<StatItemJaltaria> loot, BitVector32 rarityMask)
	{
		sortedLoot = new List<StatItemJaltaria>();
		stackedLoot = new Dictionary<StatItemJaltaria, int>();

		foreach (StatItemJaltaria item in loot)
		{
			// The mask is tested at the bit whose position is the rarity value; for example,
			// rarity 2 checks 1 << 2 = 4, and a mask built from int.MaxValue passes every rarity
			// below 31.
			if (ShouldDisplayItem(item) && rarityMask[1 << (int)item.LootItem.rarity])
            {		
                // Duplicates are found by the dictionary's equality for the item. The first
                // occurrence enters sortedLoot and later ones only raise its count, so three equal
                // items give one row with count 3.
                if (!stackedLoot.ContainsKey(item))
                {
                    stackedLoot.Add(item, 1);
                    sortedLoot.Add(item);
                }
                else
                {
                    stackedLoot[item]++;
                }
            }
        }

		// Sort uses the items' default comparer; stackedLoot is keyed by item, so counts stay
		// correct after sorting.
		sortedLoot.Sort();

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		StatItemJaltaria item = sortedLoot[index];
		(listEntry as InventoryListItem).Init(item, false, stackedLoot[item], false, false);
	}

    /// <summary>
    /// Items of any other type are left out of both this list and LootPreviewList.
    /// </summary>
    public static bool ShouldDisplayItem(StatItemJaltaria item)
    {
        return item.LootItem.type == LootItem.ItemType.MONEY ||
			   item.LootItem.type == LootItem.ItemType.COMPONENT ||
               item.LootItem.type == LootItem.ItemType.CARD ||
			   item.LootItem.type == LootItem.ItemType.EQUIPABLE ||
               item.LootItem.type == LootItem.ItemType.BLUEPRINT;
    }
} //end class
