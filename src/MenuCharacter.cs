using UnityEngine;

public class MenuCharacter : MenuCharacterBase
{	
	public EquipSlotUI[] equipSlots;
	
	public InventoryList inventoryList;
	protected bool inventoryListNeedsUpdate;
	
	protected EquipSlot selectedSlot = EquipSlot.WEAPON; //Shouldn't ever get used at its default value, but just in case
	
	protected bool ignoreSwipe = true;
	
	void Start()
	{
		inventoryList.Init();
		// Removing before adding prevents duplicate handlers.
		inventoryList.OnSelected -= OnInventoryItemSelected;
		inventoryList.OnSelected += OnInventoryItemSelected;
		
		foreach(EquipSlotUI slotUI in equipSlots)
		{
			slotUI.onSelected -= OnEquipSlotSelected;
			slotUI.onSelected += OnEquipSlotSelected;
		}
	}
	
	void Update()
	{
		if(inventoryListNeedsUpdate)
		{
			// Deferred, so an account load refreshes the list once, in the next Update.
			inventoryList.UpdateList(AccountManager.Instance.Inventory, selectedSlot, false, false);
			inventoryListNeedsUpdate = false;
		}
	}
	
	protected override void OnAccountLoaded()
	{
		base.OnAccountLoaded();
		inventoryListNeedsUpdate = true;
	}
	
	public override bool OnSwipeVertical(float swipeValue)
	{
		// Returning false leaves every swipe to the parent menu.
		return false;
	}
	
	public override bool OnSwipeHorizontal(float swipeValue)
	{
		return false;
	}
	
	public override void ShowCharacter(CharacterJaltaria character)
	{
		base.ShowCharacter(character);
		
		//Show the equip loadout of the player
		for(int index = 0, blanks = 0; (index < character.EquippedIds.Length) && (index - blanks < equipSlots.Length); index++)
		{
			// Hidden equip indices take no UI slot. With index 2 hidden, EquippedIds[3] fills
			// equipSlots[2]. The loop stops when the IDs or the visible slots run out.
			if(!EquipableJaltaria.IsEquipSlotVisible(index))
			{
				//Space we're skipping will be occupied by the next valid slot, must count the blanks
				blanks++;
				continue;
			}
			
			int equipId = character.EquippedIds[index];
			EquipSlotUI slotUI = equipSlots[index - blanks];

			slotUI.Item = InventoryManager.GetItemById(equipId);
		}
	}
	
	private void OnEquipSlotSelected(EquipSlotUI selected)
	{
		//Set the selected slot to the type of slot the user selected
		selectedSlot = selected.slotType;
		
		// Immediate refresh, filtered to the selected slot type.
		inventoryList.UpdateList(AccountManager.Instance.Inventory, selectedSlot, false, false);
	}
	
	private void OnInventoryItemSelected(ListItemBase listItem)
	{
		InventoryListItem inv = (InventoryListItem)listItem;
		
		//Equip
		if(displayedCharacter.EquipItemToSlot(inv.Item.LootItem.id, (int)selectedSlot))
		{
			// Redraw the whole loadout after a successful equip.
			ShowCharacter(displayedCharacter);
		}
		else
		{
			//Show error message explaining why the item couldn't be equipped
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_equip_low_level", string.Empty));
			
			Analytics.LogAnalytic("Errors", "Type", "EquipUiFailed");
		}
	}
}
