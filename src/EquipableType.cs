/// <summary>
/// Kind of an equipable item. Stored by name, so the names must not change.
/// </summary>
public enum EquipableType
{
	NONE = 0,
	WEAPON,
	JETPACK,
	ABILITY,
	ARMOR,
	CORE,
	ACCESSORY,
	PET,
	ANNOUNCER_VOICE_PACK,
}
