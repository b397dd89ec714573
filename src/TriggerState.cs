using UnityEngine;

/// <summary>
/// Switches a collider of an NPC on or off for hits: projectiles and the player skip colliders
/// whose TriggerState is disabled, while colliders without one always count.
/// </summary>
public class TriggerState : MonoBehaviour
{
	public bool triggerEnabled = true;
}
