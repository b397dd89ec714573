using System.Collections.Generic;

/// <summary>
/// The store's items of one category, one StoreListItem each, in the store's order.
/// </summary>
public class StoreList : ListBase
{
	private List<StatItemJaltaria> displayedItems = new List<StatItemJaltaria>();

	public override int ListEntryCount { get { return displayedItems.Count; } }

	/// <summary>
	/// Keeps the items of lootItemType; with an equipable type other than NONE, only equipables of
	/// that type.
	/// </summary>
	public void UpdateList(List<StatItemJaltaria> storeItems, LootItem.ItemType lootItemType, EquipableType equipableType)
	{
		displayedItems = new List<StatItemJaltaria>();
		if (storeItems != null)
		{
			foreach (StatItemJaltaria item in storeItems)
			{
				if (item.LootItem == null || item.LootItem.type != lootItemType)
				{
					continue;
				}
				if (equipableType != EquipableType.NONE && !EquipableJaltaria.IsEquipableOfType(item.itemId, equipableType))
				{
					continue;
				}
				displayedItems.Add(item);
			}
		}

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		((StoreListItem)listEntry).Item = displayedItems[index];
	}
}
