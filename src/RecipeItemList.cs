/*
 * Lists the items of a recipe's products or components. It keeps the id-to-quantity map and the
 * craft count so that each entry can show owned against required amounts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecipeItemList : ListBase
{
	private bool isProducts;
	private Dictionary<int, int> recipeItems;
	private List<StatItemJaltaria> displayedItems = new List<StatItemJaltaria>();
	
	protected int craftCount = 1;
	
	public override int ListEntryCount
	{
		get
		{
			return displayedItems.Count;
		}
	}
	
    public void UpdateList (Dictionary<int, int> recipeItems, bool _isProducts, int _craftCount)
	{
		isProducts = _isProducts;
		this.recipeItems = recipeItems;
		// Ids that InventoryManager cannot find are skipped, so ListEntryCount can be smaller than
		// the dictionary.
		displayedItems = new List<StatItemJaltaria>();
		craftCount = _craftCount;
		foreach (KeyValuePair<int, int> kvp in recipeItems)
		{
			StatItemJaltaria statItem = InventoryManager.GetItemById(kvp.Key);
			if (statItem != null)
			{
				displayedItems.Add(statItem);
			}
		}
		
		UpdateList();
	}
	
	protected override void InitListEntry (ListItemBase listEntry, int index)
	{	
		base.InitListEntry(listEntry, index);
		
		// The required amount is the per-craft quantity times craftCount; for example, 2 per craft
		// with a count of 3 needs 6. Showing an entry also marks its item as seen.
		StatItemJaltaria statItem = displayedItems[index];
		((RecipeItemListItem)listEntry).Init(statItem, isProducts, AccountManager.Instance.GetInventoryQuantityByItemId(statItem.itemId), recipeItems[statItem.itemId] * craftCount);
		AccountManager.Instance.MarkNewItemSeen(statItem.itemId);
		AccountManager.Instance.MarkOLNewItemSeen(statItem.itemId);	
	}
}
