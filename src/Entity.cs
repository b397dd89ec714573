/// <summary>
/// Names for the equipped-item slots of an entity. Each Category value is the index of that slot
/// in CharacterJaltaria's equipped-id arrays (see EquipSlot).
/// </summary>
public class Entity
{
	public enum Category
	{
		RIGHTHAND = EquipSlot.WEAPON,
	}
}
