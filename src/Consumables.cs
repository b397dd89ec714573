/// <summary>
/// Checks made before asking the server to consume items.
/// </summary>
public static class Consumables
{
	/// <summary>
	/// True when the item is of a consumable type and the account holds at least the count, which
	/// must be positive.
	/// </summary>
	public static bool CanConsumeItem(int itemId, int count)
	{
		if (count <= 0 || AccountManager.Instance == null)
		{
			return false;
		}

		LootItem item = LootItem.GetItemById(itemId);
		if (item == null || !item.IsConsumableType())
		{
			return false;
		}

		return AccountManager.Instance.GetInventoryQuantityByItemId(itemId) >= count;
	}
}
