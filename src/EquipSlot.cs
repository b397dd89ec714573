/// <summary>
/// Equipment slots of a character. CharacterJaltaria's equipped-id arrays are indexed by these
/// values, so the order is the order of those arrays; COUNT equals EquipableJaltaria.MaxSlots.
/// MenuPetsUI indexes them with LootItem.LootType.PET, which must keep PET's value.
/// </summary>
public enum EquipSlot
{
	NONE = -1,
	JETPACK = 0,
	JETPACK_SUPER,
	WEAPON,
	ABILITY1,
	ABILITY2,
	ARMOR,
	CORE,
	PET,
	ACCESSORY,
	ACCESSORY2,
	COUNT,
}
