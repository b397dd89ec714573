/*
 * Mine that destroys itself by firing its first weapon slot and then setting its health to zero.
 * The first hit it takes, or landing on something below it, sets this off.
 */
using UnityEngine;
using System.Collections;

public class MineController : NPCController 
{
	private bool suicideActive = false;

	public override void Init()
	{
		suicideActive = false;
		base.Init();
	}

	public override int HandleSelfAttacked (StatWeapon.DamageTypes damageType, StatWeaponJaltaria.DamageElements damageElement, StatWeaponJaltaria.DamageClasses damageClass, int damage, StatCharacter damageSource)
	{
		// The suicideActive flag makes sure only one suicide coroutine ever runs per Init.
		if (!suicideActive)
		{
			StartCoroutine(DelayedSuicide());
		}
		
		base.HandleSelfAttacked(damageType, damageElement, damageClass, damage, damageSource);
		
		// Always reports 0 to the caller, whatever the base call returned.
		return 0;
	}
	
	protected IEnumerator DelayedSuicide()
	{
		suicideActive = true;
		
		WeaponVolume weapon = null;
		
		if (weaponSlots.Length > 0 && weaponSlots[0] != null)
		{
			weapon = weaponSlots[0] as WeaponVolume;
			
			if (weapon != null)
			{
				// Targets are refreshed first so the shot hits whatever is in the volume now.
				weapon.volume.ForceUpdateTargets();
				weapon.FireWeapon((StatBase)null);
			}
		}
		
		// Waits until the weapon is firing or the mine is dead. Without a weapon volume, it moves
		// straight on.
		while (weapon != null && (weapon.CurrentState != WeaponBase.WeaponState.FIRING && !IsDead))
		{
			yield return null;
		}
		
		// Waits one more frame before health is set to zero.
		yield return null;
		
		Health = 0;
	}

	protected override void Update ()
	{
		base.Update();

		if (!suicideActive && (LastCollisionFlags & CollisionFlags.Below) == CollisionFlags.Below)
		{
			// self-destruct when colliding below
			StartCoroutine(DelayedSuicide());

		}
	}
}
