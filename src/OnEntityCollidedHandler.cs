using UnityEngine;

/// <summary>
/// An entity's character controller hit a collider while moving (EntityController.onCollided).
/// </summary>
public delegate void OnEntityCollidedHandler(ControllerColliderHit hit);
