/// <summary>
/// An entity's health has reached zero. A handler that returns true keeps it from dying
/// (EntityController.onBeforeDied).
/// </summary>
public delegate bool OnEntityBeforeDiedHandler(EntityController controller);
