/// <summary>
/// Equipment slots of a character. CharacterJaltaria's equipped-id arrays are indexed by these
/// values, so the order is the order of those arrays; COUNT equals EquipableJaltaria.MaxSlots.
/// The code fixes some of them: slots 0 and 1 are the jet and super jet (Equipable's event buf
/// locations), 2 is the weapon (CharacterPreviewAnchor) and 7 the pet (Analytics).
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
