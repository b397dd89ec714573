/// <summary>
/// A character's equipment has finished spawning.
/// </summary>
public delegate void OnEquipmentSpawned();
