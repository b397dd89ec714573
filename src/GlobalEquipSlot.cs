/// <summary>
/// Account-wide equipment slots, not tied to a character. Slot 0 takes the announcer voice pack
/// (EquipableJaltaria.CanEquipToGlobalSlot).
/// </summary>
public enum GlobalEquipSlot
{
	ANNOUNCER_VOICE_PACK = 0,
	COUNT,
}
