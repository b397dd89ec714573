using UnityEngine;

/// <summary>
/// A level hazard run by the activation system: while activated its weapon fires whenever it is
/// ready, and deactivating stops it.
/// </summary>
public class Trap : Activatable
{
	public WeaponBase weapon;

	public override void Init()
	{
		base.Init();

		if (weapon != null)
		{
			weapon.Init();
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();

		if (weapon != null)
		{
			weapon.StopWeapon();
		}
	}

	protected virtual void Update()
	{
		if (isActivated && weapon != null && weapon.IsReadyToFire)
		{
			weapon.FireWeapon();
		}
	}
}
