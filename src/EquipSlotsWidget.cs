/*
 * Lays out the selected character's equipment across the slot UIs. UpdateDisplay rebuilds the
 * character from the JSON in the UI state, fills each visible slot and highlights the selected
 * one. A slot click writes the new slot number back into the window's state and forces a refresh,
 * which brings the widget back through UpdateDisplay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EquipSlotsWidget : BaseWidget
{
    public EquipSlotUI[] equipSlots;
        
    protected CharacterJaltaria charToShow;
    
    protected GameObject      chrGO;
    protected EquipSlot selectedSlot = EquipSlot.WEAPON;
    

    public void OnDestroy() {
        foreach( EquipSlotUI ui in equipSlots ) {
            ui.onSelected -= OnEquipSlotSelected;    
        }
        
        if( chrGO != null ) {
            GameObject.Destroy( chrGO );
        }
    }
    
    public override void Init(BaseWindow win, string sKey){
        // Removing the handler before adding it keeps repeated Init calls from subscribing twice.
        foreach( EquipSlotUI ui in equipSlots ) {
            ui.onSelected -= OnEquipSlotSelected;    
            ui.onSelected += OnEquipSlotSelected;
        }

        base.Init(win,sKey);
    }
    
    private void OnEquipSlotSelected( EquipSlotUI selected ) {
        
        selectedSlot = selected.slotType;
        
        // The slot is stored as its integer value, so WEAPON becomes its enum number as text,
        // which UpdateDisplay parses back.
        parentWin.PushVar( "EquipSlotsSelectedSlot", ((int)selectedSlot).ToString() );     
        parentWin.ForceRefresh();
    }

    public override void UpdateDisplay( Dictionary<String, String> uiState ) {
        if( chrGO != null ) {
            // The previous temporary character object is destroyed before a new one is built from
            // the state.
            GameObject.Destroy( chrGO );
        }
        
        if( uiState != null && uiState.ContainsKey( "EquipSlotsChar" ) ) {
        
            //reset it for this data update
            selectedSlot = EquipSlot.NONE;
            
            if( uiState != null && uiState.ContainsKey( "EquipSlotsSelectedSlot" ) ) {
                string str = uiState["EquipSlotsSelectedSlot"];
                int value = -1;
            
                if( Int32.TryParse( str, out value ) ) {
                    // A value that fails to parse leaves the slot as NONE, so no slot is
                    // highlighted.
                    selectedSlot = (EquipSlot)value;
                }
            }   
        
            chrGO = new GameObject();
            charToShow = CharacterJaltaria.FromJSON( chrGO, new JSONObject( uiState["EquipSlotsChar"] ) );
                
            // basis counts the hidden equip indices skipped so far, so equipped index i maps to UI
            // slot i - basis; if index 1 is hidden, EquippedIds[2] fills equipSlots[1]. The loop
            // stops when the equipped ids run out or every UI slot is filled.
            for( int i = 0, basis = 0; i < charToShow.EquippedIds.Length && (i - basis) < equipSlots.Length; ++i ) {
                if( !EquipableJaltaria.IsEquipSlotVisible( i ) ) {
                    basis++;
                    continue;   
                }
            
                int itemId = charToShow.EquippedIds[i];
                EquipSlotUI ui = equipSlots[i-basis];
                ui.Item = InventoryManager.GetItemById( itemId );
                ui.IsSelected = ( ui.slotType == selectedSlot );
            }
        }
        
        
        
        base.UpdateDisplay( uiState );
    }
      
}
