/*
 * Shows one equipment slot: assigning an item fills a loot icon inside the slot's frame, selection
 * state is stored on that icon, and a click is passed to whoever subscribed to the slot's
 * delegate, such as the slots widget.
 */
using UnityEngine;


public class EquipSlotUI : MonoBehaviour
{
    public EquipSlot slotType;

    public RectTransform itemIconFrame;
    public OnEquipSlotSelected onSelected;
    public GameObject lootIconPrefab;
        
    protected LootIcon             lootIcon;
    protected StatItemJaltaria          item;
    
    public StatItemJaltaria Item {
        get { return item; }
        // The icon is created from the prefab only on the first assignment and reused after that;
        // a null item still initializes the icon, with a null loot item.
        set { 
            item = value;
            if( lootIcon != null ) {
                lootIcon.Init( item != null ? item.LootItem : null, itemIconFrame, false );
            } else if( lootIconPrefab != null ) {
                GameObject go = GameObject.Instantiate( lootIconPrefab ) as GameObject;
                lootIcon = go.GetComponent<LootIcon>();
                lootIcon.Init( item != null ? item.LootItem : null, itemIconFrame, false );
            }
        }
    }
    
    public bool IsSelected { 
        // With no icon yet the slot reads as unselected, and setting the flag is ignored.
        get { return lootIcon != null ? lootIcon.IsSelected : false; }
        set { 
            if( lootIcon != null )
                lootIcon.IsSelected = value;
        }
    }
    
    public void OnSlotSelected() {
        // The slot passes itself, so the handler can read its slotType.
        if( onSelected != null )
            onSelected( this );
    }
}
