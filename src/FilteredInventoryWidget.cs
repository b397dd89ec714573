/*
 * Base inventory list widget: it reads the selected equip slot from the window state and refreshes
 * the list with the account inventory, that slot and the equipped or unequipped filter flags that
 * subclasses set before Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FilteredInventoryWidget : BaseWidget
{    
    public InventoryList inventoryList;
    
    protected bool           showOnlyUnEquipped;
    protected bool           showOnlyEquipped;
    
   
    /// <summary>
    /// Shared with subclasses, which use it to know which slot an action applies to.
    /// </summary>
    protected EquipSlot      selectedSlot = EquipSlot.NONE;
    
    protected virtual void OnDestroy() {
        inventoryList.OnSelected -= OnInventoryItemSelected;
    }
    
    public override void Init( BaseWindow win, string sKey ) {
        inventoryList.Init();   
        // Unsubscribing first keeps repeated Init calls from adding the handler twice.
        inventoryList.OnSelected -= OnInventoryItemSelected;  
        inventoryList.OnSelected += OnInventoryItemSelected;     
        
        base.Init(win,sKey);
    }

    public override void UpdateDisplay( Dictionary<String, String> uiState ) {
        // Reset on every update so a missing or unparsable value means NONE rather than the
        // previous slot.
        selectedSlot = EquipSlot.NONE;      
        
        if( uiState!= null && uiState.ContainsKey( "EquipSlotsSelectedSlot" ) ) {
            string str = uiState["EquipSlotsSelectedSlot"];
            int value = -1;
            
            if( Int32.TryParse( str, out value ) ) {
                selectedSlot = (EquipSlot)value;
            }
        }     
        
        inventoryList.UpdateList( AccountManager.Instance.Inventory, selectedSlot, showOnlyUnEquipped, showOnlyEquipped );
        base.UpdateDisplay( uiState );
    }

    /// <summary>
    /// Empty hook that subclasses override to react to a list selection.
    /// </summary>
    protected virtual void OnInventoryItemSelected( ListItemBase listItem ) {        
            
    }
}
