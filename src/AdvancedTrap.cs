/*
 * A trap that, on its first Init, instantiates its weapon prefab as a child with zeroed local
 * position, identity rotation and unit scale. It then hands an optional volume override and
 * knockback plane to the WeaponVolume and BufKnockback components found under it, before the base
 * trap init runs. Activation and deactivation copy the base isActivated flag onto an extra set of
 * colliders. Delayed activation waits a random 0 to 0.25 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdvancedTrap : Trap
{
	public WeaponBase weaponPrefab;

	public VolumeForWeaponBase volumeForWeapon;

	public Transform knockbackPlane;

	public Collider[] colliders;

	public override void Init()
	{
		// The weapon == null check keeps a repeated Init from instantiating a second weapon.
		if (weaponPrefab != null && weapon == null)
		{
			weapon = (WeaponBase)Instantiate(weaponPrefab);
			weapon.transform.SetParent(transform);
			weapon.transform.localPosition = Vector3.zero;
			weapon.transform.localRotation = Quaternion.identity;
			weapon.transform.localScale = Vector3.one;
			if (volumeForWeapon != null)
			{
				WeaponVolume weaponVolume = transform.GetComponentInChildren<WeaponVolume>();
				if (weaponVolume != null)
				{
					weaponVolume.OverrideWeaponVolume(volumeForWeapon);
				}
			}
			if (knockbackPlane != null)
			{
				BufKnockback knockback = transform.GetComponentInChildren<BufKnockback>();
				if (knockback != null)
				{
					knockback.knockbackPlane = knockbackPlane;
				}
			}
		}
		base.Init();
	}

	public override void Activate()
	{
		base.Activate();
		if (colliders != null)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i] != null)
				{
					// Set after base.Activate, so the colliders follow whatever state the base
					// left; Deactivate does the same.
					colliders[i].enabled = isActivated;
				}
			}
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();
		if (colliders != null)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i] != null)
				{
					colliders[i].enabled = isActivated;
				}
			}
		}
	}

	protected override IEnumerator DelayedActivate()
	{
		yield return new WaitForSeconds(Random.Range(0f, 0.25f));
		Activate();
	}

	private void OnDrawGizmosSelected()
	{
		if (knockbackPlane != null)
		{
			Gizmos.color = Color.yellow;
			Gizmos.matrix = Matrix4x4.TRS(knockbackPlane.position, knockbackPlane.rotation, Vector3.one);
			// Draws the plane as a thin box twice its scaled size in its own space, plus a ray
			// along its forward axis.
			Gizmos.DrawWireCube(Vector3.zero, new Vector3(2f * knockbackPlane.lossyScale.x, 2f * knockbackPlane.lossyScale.y, 0.05f));
			Gizmos.DrawRay(Vector3.zero, Vector3.forward);
		}
	}
}
