/*
 * An AdvancedTrap that, after a random delay, moves along the world vertical under scaled gravity
 * with clamped speed. Once a short collision grace period has passed, it sphere-casts downward
 * each frame over the distance just moved. A hit spawns a pooled impact effect, deactivates the
 * trap and asks the parent Spawnable for a delayed destroy. The cast radius comes from a
 * swept-sphere volume, a sphere collider's radius or a collider's bounds extent, and defaults to
 * 0.1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FallingTrap : AdvancedTrap
{
	public float initialVelocity;

	public float collisionDelay = 0.5f;

	public float gravityScale = 1f;

	public float maxVelocity = 100f;

	public float fallDelayMin;

	public float fallDelayMax = 0.25f;

	public LayerMask collisionLayerMask = -1;

	public VfxManager impactFxPrefab;

	protected float currentVelocity;

	protected float collisionDelayTimer;

	protected bool waitingToActivate;

	protected float collisionRadius = 0.1f;

	public override void Activate()
	{
		// waitingToActivate blocks a second delayed start while one is pending; with zero delay it
		// is never set.
		if (!waitingToActivate)
		{
			StartCoroutine(DelayedActivate());
		}
	}

	protected override IEnumerator DelayedActivate()
	{
		float delay = 0f;
		if (fallDelayMax > 0f)
		{
			delay = Random.Range(fallDelayMin, fallDelayMax);
		}
		if (delay > 0f)
		{
			waitingToActivate = true;
			yield return new WaitForSeconds(delay);
			waitingToActivate = false;
		}
		base.Activate();
		// Velocity and timers are set only if the base actually switched the trap on.
		if (isActivated)
		{
			currentVelocity = initialVelocity;
			collisionDelayTimer = collisionDelay;
			VolumeForWeaponBase volume = volumeForWeapon;
			if (volume == null)
			{
				volume = GetComponentInChildren<VolumeForWeaponBase>();
			}
			collisionRadius = 0.1f;
			if (volume != null)
			{
				if (volume is SweptSphereForWeapon)
				{
					collisionRadius = (volume as SweptSphereForWeapon).radius;
					// Ends the coroutine once the swept-sphere radius is taken, skipping the
					// collider lookup.
					yield break;
				}
				Collider myCollider = GetComponentInChildren<Collider>();
				if (myCollider != null)
				{
					if (myCollider is SphereCollider)
					{
						collisionRadius = (myCollider as SphereCollider).radius;
					}
					else
					{
						collisionRadius = myCollider.bounds.extents.magnitude;
					}
				}
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		if (isActivated)
		{
			// Example: gravityScale 1, zero initial velocity and a 0.02 s frame give velocity
			// -0.196 and a 0.00392 drop that frame.
			currentVelocity = Mathf.Clamp(currentVelocity + gravityScale * -9.8f * Time.deltaTime, 0f - maxVelocity, maxVelocity);
			Vector3 startPos = base.transform.position;
			base.transform.position += Vector3.up * currentVelocity * Time.deltaTime;
			Vector3 endPos = base.transform.position;
			float distance = Vector3.Distance(startPos, endPos);
			// On the frame the timer runs out there is still no cast; casting starts on the next
			// frame.
			if (!(collisionDelayTimer <= 0f))
			{
				collisionDelayTimer -= Time.deltaTime;
			}
			else if (Physics.SphereCast(startPos, collisionRadius, -Vector3.up, out var hitInfo, distance, collisionLayerMask))
			{
				if (impactFxPrefab != null)
				{
					Transform instance = WeaponBase.FxPool.Spawn(impactFxPrefab.transform, hitInfo.point, Quaternion.LookRotation(hitInfo.normal));
					VfxManager impactVfx = instance.GetComponent<VfxManager>();
					impactVfx.StartFx(0f, null, WeaponBase.FxPool);
				}
				Deactivate();
				Spawnable spawnable = GetComponentInParent<Spawnable>();
				if (spawnable != null)
				{
					spawnable.DelayedDestroy();
				}
			}
		}
	}
}
