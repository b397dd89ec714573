using UnityEngine;

/// <summary>
/// A wind volume switched by the activation system: while activated it pushes a player inside
/// its trigger along pushVelocity (screen space, units per second), up to maxPushSpeed.
/// </summary>
public class PhysicsVolume : Activatable
{
	public Vector2 pushVelocity = Vector2.zero;
	public float maxPushSpeed = 5.0f;

	protected override void OnTriggerStay(Collider obj)
	{
		base.OnTriggerStay(obj);

		if (!isActivated)
		{
			return;
		}

		PlayerController player = obj.GetComponentInParent<PlayerController>();
		if (player != null)
		{
			player.AddVelocityMod(pushVelocity * Time.deltaTime, maxPushSpeed);
		}
	}
}
