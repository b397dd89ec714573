/// <summary>
/// An entity was made the combat target of sourceEntity, or stopped being it
/// (EntityControllerBase.OnTargeted / OnUntargeted).
/// </summary>
public delegate void OnTargetChanged(EntityControllerBase sourceEntity);
