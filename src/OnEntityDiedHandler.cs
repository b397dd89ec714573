/// <summary>
/// An entity has died (EntityController.onDied).
/// </summary>
public delegate void OnEntityDiedHandler(EntityController controller);
