/// <summary>
/// An equip inventory row asks to unequip its item (EquipInventoryListItem.onEquipItemUnequipped).
/// </summary>
public delegate void OnEquipInventoryListItem(EquipInventoryListItem listItem);
