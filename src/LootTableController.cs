/// <summary>
/// A pickup that holds a roll of a loot table: picking it up rolls lootTable, with the player's
/// combo count as bonus.
/// </summary>
public class LootTableController : LootControllerBase
{
	[LootTable]
	public string lootTable = string.Empty;

	public override void PickUp()
	{
		base.PickUp();

		if (LootManager.Instance != null && !string.IsNullOrEmpty(lootTable))
		{
			LootManager.Instance.RollLoot(lootTable, playerTarget != null ? playerTarget.ComboCount : 0);
		}

		gameObject.SetActive(false);
	}
}
