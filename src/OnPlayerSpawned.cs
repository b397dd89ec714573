/// <summary>
/// A mode manager's player has spawned (ModeManager.AddPlayerSpawnedCallback). Not the same as
/// PlayerController's OnPlayerSpawn(bool initial), which reports the player's own spawns.
/// </summary>
public delegate void OnPlayerSpawned(PlayerController player);
