/// <summary>
/// Equipment slots of a character. CharacterJaltaria's equipped-id arrays are indexed by these
/// values, so the order is the order of those arrays; COUNT equals EquipableJaltaria.MaxSlots.
/// </summary>
public enum EquipSlot
{
	NONE = -1,
	WEAPON = 0,
	JETPACK,
	JETPACK_SUPER,
	ABILITY1,
	ABILITY2,
	ARMOR,
	CORE,
	ACCESSORY,
	ACCESSORY2,
	PET,
	COUNT,
}
