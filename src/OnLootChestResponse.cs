/// <summary>
/// Callback receiving a LootChestRecord and a bool success flag.
/// </summary>
public delegate void OnLootChestResponse(LootChestRecord lootChestRecord, bool success);
