/// <summary>
/// A loot chest panel's open button was clicked.
/// </summary>
public delegate void OnLootChestButtonClick(LootChestPanelBase lootChestPanelClicked);
