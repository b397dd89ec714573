using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// InventoryList displays the passed list of StatItems
/// </summary>
public class InventorySimpleList : ListBase
{
	/// <summary>
	/// displayedInventory holds all the items that are currently displayed in the list
	/// </summary>
	private List<StatItemJaltaria> displayedInventory = new List<StatItemJaltaria>();

	/// <summary>
	/// Count of the entries
	/// </summary>
	public override int ListEntryCount { get { return displayedInventory.Count; } }

	/// <summary>
	/// UpdateList with given item selection
	/// </summary>
	public void UpdateList(Dictionary<StatItemJaltaria, int> inventory, EquipableType filter = EquipableType.NONE)
	{
		// Filter displayed items by type
		displayedInventory = new List<StatItemJaltaria>();
		// A null inventory leaves the list empty but still refreshes it.
		if (inventory != null) {
			foreach (var stat in inventory) {
				// NONE shows every item.
				if (filter == EquipableType.NONE || EquipableJaltaria.IsEquipableOfType(stat.Key.LootItem.id, filter)) {
					displayedInventory.Add(stat.Key);
				}
			}

			displayedInventory.Sort();
		}

		// Refresh list
		UpdateList();
	}

	/// <summary>
	/// Sets only the item, with no count, sell value or selection.
	/// </summary>
	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		((StatItemListItem)listEntry).Item = displayedInventory[index];
	}

}
