using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// InventoryList displays the passed list of StatItems
/// </summary>
public class InventoryList : ListBase
{
	/// <summary>
	/// showUnequipButton determines whether to show the unequip button, shows only the icon if false
	/// </summary>
	public bool showUnequipButton;

	/// <summary>
	/// showSellValues determines whether the sell value is displayed
	/// </summary>
	public bool showSellValues;

	/// <summary>
	/// filterForSellableOnly only allows items the player can sell
	/// </summary>
	public bool filterForSellableOnly;

	/// <summary>
	/// does what it sais on the label, scrolls to the first item the player has resources for on appearing
	/// </summary>
	public bool scrollToFirstEquipable;

	/// <summary>
	/// inventory holds all the items this list can cycle through
	/// </summary>
	private Dictionary<StatItemJaltaria, int> inventory = new Dictionary<StatItemJaltaria, int>();

	/// <summary>
	/// displayedInventory holds all the items that are currently displayed in the list
	/// </summary>
	private List<StatItemJaltaria> displayedInventory = new List<StatItemJaltaria>();

	/// <summary>
	/// NONE turns off the slot filter, the equipped highlight and new-item marking for every entry.
	/// </summary>
	private EquipSlot selectedSlot = EquipSlot.NONE;

	/// <summary>
	/// Count of the entries
	/// </summary>
	public override int ListEntryCount { get { return displayedInventory.Count; } }

	/// <summary>
	/// UpdateList with given item selection
	/// </summary>
	public void UpdateList(Dictionary<int, int> inventory, EquipSlot selectedSlot = EquipSlot.NONE, bool showOnlyUnequipped = false, bool showOnlyEquipped = false)
	{
		Dictionary<StatItemJaltaria, int> stats = new Dictionary<StatItemJaltaria, int>();

		foreach(var kvp in inventory) {
			StatItemJaltaria item = InventoryManager.GetItemById(kvp.Key);
			if (item != null) {
				stats.Add(item, kvp.Value);
			}
		}

		UpdateList(stats, selectedSlot, showOnlyUnequipped, showOnlyEquipped);
	}

	/// <summary>
	/// UpdateList with given item selection
	/// </summary>
	public void UpdateList(Dictionary<StatItemJaltaria, int> inventory, EquipSlot selectedSlot = EquipSlot.NONE, bool showOnlyUnequipped = false, bool showOnlyEquipped = false)
	{
		// InitListEntry looks up counts with inventory[item], so every displayed item must be a
		// key of this dictionary. This holds because displayedInventory is built only from its
		// keys.
		this.inventory = inventory;
		this.selectedSlot = selectedSlot;

		// Filter displayed items by type
		if (inventory != null) {
			// A slot whose type is NONE disables the type filter, so every item passes.
			EquipableType type = EquipableJaltaria.GetEquipTypeForSlot((int)selectedSlot);
			CharacterJaltaria selectedCharacter = CharacterManager.Instance.SelectedCharacter;

			displayedInventory = new List<StatItemJaltaria>();
			foreach (var stat in inventory) {

				if (type == EquipableType.NONE || EquipableJaltaria.IsEquipableOfType(stat.Key.LootItem.id, type)) {

					// Owned count comes from the account, not from the passed counts. An item is
					// hidden when every owned copy is equipped: with 2 owned and 2 equipped it is
					// hidden, with 3 owned it is shown.
					if (showOnlyUnequipped) {
						int id = stat.Key.itemId;
						int equippedCount = selectedCharacter.GetEquippedCountForItemID(id);
						int ownedCount = AccountManager.Instance.GetInventoryQuantityByItemId(id);
						if (ownedCount <= equippedCount) {
							continue;
						}
					}

					if (showOnlyEquipped) {
						int id = stat.Key.itemId;
						// With no slot selected, equipped is -1, so only an item with id -1
						// passes.
						int equipped = selectedSlot==EquipSlot.NONE?-1:CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)selectedSlot];
						if (equipped!=id) {
							continue;
						}
					}

					if (!filterForSellableOnly || (filterForSellableOnly && stat.Key.sellable)) {
						displayedInventory.Add(stat.Key);
					}
				}
			}

			displayedInventory.Sort();

			// Refresh list
			UpdateList();

			if (scrollToFirstEquipable) {
				// Stops an earlier scroll so two coroutines never drive the scroll position at
				// once.
				StopAllCoroutines();
				StartCoroutine(ScrollToFirstEquipable());
			}
		}
		else {
			// The stored inventory is already null at this point, and the list is cleared.
			Clear();
		}
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		int equippedID = selectedSlot==EquipSlot.NONE?-1:CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)selectedSlot];

		StatItemJaltaria item = displayedInventory[index];
		((InventoryListItem)listEntry).Init(item, showSellValues, inventory[item], equippedID == item.itemId, true, selectedSlot, showUnequipButton);

		// Items are marked seen only when the list is shown for a slot.
		if (selectedSlot != EquipSlot.NONE) {
			AccountManager.Instance.MarkNewItemSeen(item.itemId);
			AccountManager.Instance.MarkOLNewItemSeen(item.itemId);
		}
	}

	public IEnumerator ScrollToFirstEquipable()
	{
		// Entry positions are read 0.25 s after the list was rebuilt.
		yield return new WaitForSeconds(0.25f);
		if (listGrid != null) {
			// With no player, 9999 makes every entry count as usable. The +1 also counts items one
			// level above the player: at level 10, items needing level 11 qualify.
			int myLevel = 9999;
			if (MenuManager.Instance != null && MenuManager.Instance.Player != null) {
				myLevel = MenuManager.Instance.Player.Stats.level+1;
			}
			InventoryListItem firstEquipable = null;
			foreach (var item in listItems) {
				InventoryListItem invItem = item as InventoryListItem;
				if (invItem != null && myLevel >= invItem.Item.requiredLevel.IntValue) {
					firstEquipable = invItem;
					break;
				}
			}

			if (firstEquipable != null) {
				RectTransform rectTrans = firstEquipable.GetComponent<RectTransform>();
				if (rectTrans != null) {
	                Vector2 pos = rectTrans.anchoredPosition;
					float scrollToPos = pos.y;

	                ScrollRect scrollRect = rectTrans.GetComponentInParent<ScrollRect>();
					if (scrollRect != null) {
		                RectTransform scrollRectTrans = scrollRect.GetComponent<RectTransform>();
						if (scrollRectTrans != null) {
							// Normalized position where 1 is the top, offset by 15 px. With entry
							// y = -265, content height 1200 and viewport 700: 1 - (265-15)/500 =
							// 0.5.
							scrollToPos = Mathf.Clamp01(1f - ((Mathf.Abs(scrollToPos)-15f) / (scrollRect.content.sizeDelta.y - scrollRectTrans.rect.height)));

			                while (true) {
			                	// Abort if player starts dragging
			                	if (InputUtils.TouchInputActive  && InputUtils.CheckForRectInput(scrollRectTrans, InputUtils.TouchScreenPos)) {
			                		yield break;
			                	}

		            			// Eases toward the target, closing about 3×dt of the remaining gap
		            			// each frame. Unscaled time keeps it moving when the time scale is
		            			// 0.
		            			scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, scrollToPos, 3f*Time.unscaledDeltaTime);

								// The loop ends within 0.001 of the target.
								if (Mathf.Abs(scrollRect.verticalNormalizedPosition - scrollToPos) < 0.001f) {
		            				break;
		            			}
		            			else yield return null;
			                }
			            }
			        }
	            }
	        }
        }
    }
}
