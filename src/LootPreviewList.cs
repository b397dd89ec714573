/*
 * Turns loot table result stats into inventory items for a preview list, one row per kept result,
 * with no stacking.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LootPreviewList : ListBase
{
	private List<StatItemJaltaria> lootList = new List<StatItemJaltaria>();
	
	public override int ListEntryCount
	{
	    get { return lootList.Count; }
	}

	public void UpdateList(List<LootTable.LootResultStats> loot)
	{
		lootList = new List<StatItemJaltaria>();
		
		foreach (LootTable.LootResultStats resultStats in loot)
		{
			StatItemJaltaria item = InventoryManager.GetItemById(resultStats.itemId);
			// Results whose id has no inventory item, or whose type LootList does not display, are
			// dropped; repeated ids stay as separate rows.
			if (item != null && LootList.ShouldDisplayItem(item))
			{
				lootList.Add(item);
			}
		}
		
		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		(listEntry as StatItemListItem).Item = lootList[index];
	}
} //end class
