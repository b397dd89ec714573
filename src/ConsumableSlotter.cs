/// <summary>
/// Named slot indices into a character's equipped-id array.
/// </summary>
public class ConsumableSlotter
{
	public static class ITEM_SLOTS
	{
		public const int WEAPON = (int)EquipSlot.WEAPON;
	}
}
