/// <summary>
/// How close an item is to being crafted, as Crafter.GetItemCraftability reports it.
/// </summary>
public enum CraftabilityState
{
	NONE,
	INPROGRESS,
	READY,
	NEW,
}
