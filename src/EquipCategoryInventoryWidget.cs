/*
 * An inventory list that equips the picked item into selectedSlot on the selected character and
 * lists only unequipped items. If EquipItemToSlot fails, it shows an insufficient-quantity message
 * and logs an analytics error. If it succeeds, the base selection handling runs. Both paths then
 * refresh the parent window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EquipCategoryInventoryWidget : FilteredInventoryWidget
{
	public override void Init (BaseWindow win, string sKey)
	{
		// The filter flags are set before base.Init so the base setup already uses them.
		showOnlyEquipped = false;
		showOnlyUnEquipped = true;
		base.Init (win, sKey);
	}

    protected override void OnInventoryItemSelected(ListItemBase listItem)
    {
        var inventoryListItemSelected = (InventoryListItem)listItem;
        bool success = CharacterManager.Instance.SelectedCharacter.EquipItemToSlot(inventoryListItemSelected.Item.LootItem.id, (int)selectedSlot);

        if (!success)
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_not_equip_insufficient_quantity", string.Empty), null, false);
            Analytics.LogAnalytic("Errors", "Type", "EquipUiFailed");
            parentWin.ForceRefresh();
        }
        else
        {
            base.OnInventoryItemSelected(listItem);
            parentWin.ForceRefresh();
        }
    }

}
