/// <summary>
/// An equip slot of the equip window was chosen.
/// </summary>
public delegate void OnEquipSlotSelected(EquipSlotUI selected);
