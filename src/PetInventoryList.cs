/*
 * List showing only the pet equipables from a given inventory. UpdateList filters them into a
 * fresh list and rebuilds. Each entry then gets its item and a selected flag, and its item is
 * marked seen in both new-item trackers.
 */
using System.Collections.Generic;
using UnityEngine;

public class PetInventoryList : ListBase {

    private List<StatItemJaltaria> displayedInventory = new List<StatItemJaltaria>();

    public override int ListEntryCount { get { return displayedInventory.Count; } }

    public StatItemListItem UpdateList(List<StatItemJaltaria> inventory) {
        displayedInventory = new List<StatItemJaltaria>();

        foreach (StatItemJaltaria item in inventory) {
            if (EquipableJaltaria.IsEquipableOfType(item.itemId, EquipableType.PET)) {
                displayedInventory.Add(item);
            }
        }

        // The base rebuild's result is cast to StatItemListItem, so this list must be set up with
        // that entry type.
        return (StatItemListItem)UpdateList();
    }

    protected override void InitListEntry(ListItemBase listEntry, int index) {
        base.InitListEntry(listEntry, index);
        StatItemListItem statItemListItem = (StatItemListItem)listEntry;

        // The index refers to the filtered list, not the inventory passed to UpdateList.
        StatItemJaltaria statItem = displayedInventory[index];
        statItemListItem.Item = statItem;
        // An entry is selected when its ID matches the equipped pet slot, the same slot
        // PetPreviewAnchor previews.
        statItemListItem.IsSelected = (statItem.itemId == CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET]);

        AccountManager.Instance.MarkNewItemSeen(statItem.itemId);
        AccountManager.Instance.MarkOLNewItemSeen(statItem.itemId);
    }
}
