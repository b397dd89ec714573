using System;
using System.Collections.Generic;

/// <summary>
/// Item list (the crafting window's blueprints) filtered by the window's filter vars: the kind of
/// item a blueprint makes (BlueprintItemTypeFilter, BlueprintEquipTypeFilter), products above the
/// selected character's level (BlueprintReqLevelFilter), products already owned
/// (BlueprintShowOwnedFilter) and the sort order by required level (BlueprintSortDescending).
/// </summary>
public class TypeFilteredItemList : ListBase
{
	private List<StatItemJaltaria> displayedItems = new List<StatItemJaltaria>();
	private Dictionary<StatItemJaltaria, int> itemCounts = new Dictionary<StatItemJaltaria, int>();
	private StatItemJaltaria selectedItem;

	public override int ListEntryCount { get { return displayedItems.Count; } }

	/// <summary>
	/// Lists the items of itemType that pass the filters. selectedItem stays selected when it is
	/// listed; otherwise the first listed item becomes the selection (null for an empty list).
	/// </summary>
	public void UpdateList(Dictionary<StatItemJaltaria, int> items, LootItem.ItemType itemType, ref StatItemJaltaria selectedItem)
	{
		LootItem.ItemType? productType = GetSceneVarEnum<LootItem.ItemType>("BlueprintItemTypeFilter");
		EquipableType? equipType = GetSceneVarEnum<EquipableType>("BlueprintEquipTypeFilter");
		bool levelFilter = GetSceneVarBool("BlueprintReqLevelFilter");
		bool hideOwned = GetSceneVarBool("BlueprintShowOwnedFilter");
		bool sortDescending = GetSceneVarBool("BlueprintSortDescending");

		int characterLevel = int.MaxValue;
		if (levelFilter && CharacterManager.Instance != null && CharacterManager.Instance.SelectedCharacter != null)
		{
			characterLevel = CharacterManager.Instance.SelectedCharacter.Level;
		}

		itemCounts = items != null ? items : new Dictionary<StatItemJaltaria, int>();
		displayedItems = new List<StatItemJaltaria>();
		foreach (KeyValuePair<StatItemJaltaria, int> kvp in itemCounts)
		{
			StatItemJaltaria item = kvp.Key;
			if (item == null || item.LootItem == null || item.LootItem.type != itemType)
			{
				continue;
			}

			StatItemJaltaria product = GetFilteredItem(item);
			if (productType.HasValue && product.LootItem.type != productType.Value)
			{
				continue;
			}
			if (equipType.HasValue && equipType.Value != EquipableType.NONE && !EquipableJaltaria.IsEquipableOfType(product.itemId, equipType.Value))
			{
				continue;
			}
			if (GetRequiredLevel(product) > characterLevel)
			{
				continue;
			}
			if (hideOwned && product != item && AccountManager.Instance.GetInventoryQuantityByItemId(product.itemId) > 0)
			{
				continue;
			}
			displayedItems.Add(item);
		}

		displayedItems.Sort(delegate(StatItemJaltaria a, StatItemJaltaria b)
		{
			int compare = GetRequiredLevel(GetFilteredItem(a)).CompareTo(GetRequiredLevel(GetFilteredItem(b)));
			if (compare == 0)
			{
				compare = a.itemId.CompareTo(b.itemId);
			}
			return sortDescending ? -compare : compare;
		});

		if (selectedItem == null || !displayedItems.Contains(selectedItem))
		{
			selectedItem = displayedItems.Count > 0 ? displayedItems[0] : null;
		}
		this.selectedItem = selectedItem;

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		StatItemJaltaria item = displayedItems[index];
		bool selected = item == selectedItem;
		InventoryListItem inventoryListItem = listEntry as InventoryListItem;
		if (inventoryListItem != null)
		{
			inventoryListItem.Init(item, false, itemCounts[item], selected);
		}
		else
		{
			StatItemListItem statItemListItem = (StatItemListItem)listEntry;
			statItemListItem.IsSelected = selected;
			statItemListItem.Item = item;
		}
	}

	/// <summary>
	/// The item the filters look at: what a blueprint crafts, or the item itself.
	/// </summary>
	private static StatItemJaltaria GetFilteredItem(StatItemJaltaria item)
	{
		StatItemJaltaria product = ToolTipComponent.GetBlueprintCraftedItem(item);
		return product != null ? product : item;
	}

	private static int GetRequiredLevel(StatItemJaltaria item)
	{
		return item.requiredLevel != null ? item.requiredLevel.IntValue : 0;
	}

	private static string GetSceneVar(string key)
	{
		return UIStateManager.Instance != null ? UIStateManager.Instance.GetCurrentSceneVar(key) : null;
	}

	private static bool GetSceneVarBool(string key)
	{
		bool result;
		return bool.TryParse(GetSceneVar(key), out result) && result;
	}

	/// <summary>
	/// Null when the var is missing or is not a name of T.
	/// </summary>
	private static T? GetSceneVarEnum<T>(string key) where T : struct
	{
		T result;
		if (Enum.TryParse<T>(GetSceneVar(key), out result))
		{
			return result;
		}
		return null;
	}
}
