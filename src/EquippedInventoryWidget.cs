/*
 * Inventory list limited to equipped items, reacting to a list item's unequip event on the
 * selected character.
 */
using System;
using UnityEngine;

public class EquippedInventoryWidget : FilteredInventoryWidget
{
    public override void Init(BaseWindow win, string sKey){
        showOnlyEquipped = true;
        showOnlyUnEquipped = false;
        
        // The event is static, so it is unsubscribed first to avoid double handling, and again in
        // OnDestroy.
        EquipInventoryListItem.onEquipItemUnequipped -= OnEquipItemUnequipped;
        EquipInventoryListItem.onEquipItemUnequipped += OnEquipItemUnequipped;
        
        base.Init(win,sKey);
        
    }
    
    protected override void OnDestroy() {
        EquipInventoryListItem.onEquipItemUnequipped -= OnEquipItemUnequipped;
        base.OnDestroy();
    }
    
    private void OnEquipItemUnequipped( EquipInventoryListItem listItem ) {
        
        CharacterJaltaria c= CharacterManager.Instance.SelectedCharacter;
        // Asks the character to put item id 0 into the slot that the base class parsed from the
        // window state; false shows a localized message and logs an error analytic, true refreshes
        // the window.
        if ( c.EquipItemToSlot( 0, (int)selectedSlot ) ==  false){        	
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString( "msg_not_equip_insufficient_quantity", string.Empty),null);
            Analytics.LogAnalytic("Errors", "Type", "EquipUiFailed");
        } 
        else {
        	parentWin.ForceRefresh();
        }
    }
}
