/*
 * Shows a chain of item ids as list entries, ordered from the bottom of the stack to its top, and
 * leaves out ids that resolve to no item. Clicking an entry's button steps the enclosing crafting
 * menu back until that entry is the last one shown.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemNavigationChainList : ListBase
{
	private List<StatItemJaltaria> itemList = new List<StatItemJaltaria>();
	
	public override int ListEntryCount { get { return itemList.Count; } }

	public void UpdateList(Stack<int> itemChain)
	{
		itemList = new List<StatItemJaltaria>();
		if (itemChain != null) {
			// A Stack enumerates newest-first, so reversing it puts the first-pushed id first. For
			// example, pushes of 5, 8 and 2 display as 5, 8, 2.
			foreach(int itemID in itemChain.Reverse()) {
				StatItemJaltaria item = InventoryManager.GetItemById(itemID);
				if (item != null) {
					itemList.Add(item);
				}
			}
		}

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		StatItemListItem t = (StatItemListItem)listEntry;
		t.Item = itemList[index];

		ButtonBase b = t.GetComponentInChildren<ButtonBase>();
		if (b != null) {
			b.OnButtonClicked += OnButtonClicked;
		}
	}

	protected void OnButtonClicked(ButtonBase button)
	{
		MenuCraftingUI crafting = button.GetComponentInParent<MenuCraftingUI>();
		GridLayoutGroup grid = button.GetComponentInParent<GridLayoutGroup>();
		StatItemListItem item = button.GetComponentInParent<StatItemListItem>();
		if (crafting != null && grid != null && item != null) {
			int count = 0;
			// Walks the grid from its last child back to the clicked entry, counting the entries
			// after it. For example, clicking the second of four entries gives a count of 2, so
			// HandleBackCLick runs twice.
			for (int i=grid.transform.childCount-1; i>=0; i--) {
				Transform child = grid.transform.GetChild(i);
				if (child.gameObject.GetInstanceID() == item.gameObject.GetInstanceID()) {
					break;
				}
				count++;
			}


			for (int i=0; i<count; i++) {
				crafting.HandleBackCLick();
			}
		}
	}

}
