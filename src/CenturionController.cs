/*
 * Enemy with three shield weapons. When the top or bottom attack starts charging, the block
 * weapon's volume is narrowed to the opposite part; when that attack starts exiting its firing,
 * the full block volume comes back. Entering phase 2 fires the turn animation.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class CenturionController : NPCController 
{
	public WeaponVolumeJALTARIA shieldBlockWeapon;
	public WeaponVolumeJALTARIA shieldTopWeapon;
	public WeaponVolumeJALTARIA shieldBottomWeapon;
	
	public VolumeForWeaponBase fullBlockVolume;
	public VolumeForWeaponBase topBlockVolume;
	public VolumeForWeaponBase bottomBlockVolume;
	
	public override int CurrentPhase 
	{
		get
		{
			return base.CurrentPhase;
		}
		set
		{
			// Acts only on a real change, so setting phase 2 again does not re-trigger the turn.
			if(base.CurrentPhase != value)
			{
				base.CurrentPhase = value;
				
				if(animController != null && base.CurrentPhase == 2)
				{
					animController.SetTrigger("TurnRequested");
				}
			}
		}
	}
	
	public override void Init ()
	{
		base.Init ();
		
		// Init must run before the shield weapons charge, or their volumes are never switched.
		shieldBlockWeapon.OnWeaponStartChargeUp += shieldBlockWeapon_OnWeaponStartChargeUp;
		
		shieldTopWeapon.OnWeaponStartChargeUp += shieldTopWeapon_OnWeaponStartChargeUp;
		shieldTopWeapon.OnWeaponStartExitFiring += shieldTopWeapon_OnWeaponStartExitFiring;
		
		shieldBottomWeapon.OnWeaponStartChargeUp += shieldBottomWeapon_OnWeaponStartChargeUp;
		shieldBottomWeapon.OnWeaponStartExitFiring += shieldBottomWeapon_OnWeaponStartExitFiring;
	}
	
	void shieldBlockWeapon_OnWeaponStartChargeUp (WeaponBase weapon, float time)
	{
		shieldBlockWeapon.OverrideWeaponVolume(fullBlockVolume);
	}
	
	void shieldBottomWeapon_OnWeaponStartChargeUp (WeaponBase weapon, float time)
	{
		// During a bottom attack, only the top part is blocked.
		shieldBlockWeapon.OverrideWeaponVolume(topBlockVolume);
	}
	
	void shieldBottomWeapon_OnWeaponStartExitFiring (WeaponBase weapon, float time)
	{
		shieldBlockWeapon.OverrideWeaponVolume(fullBlockVolume);
	}
	
	void shieldTopWeapon_OnWeaponStartChargeUp (WeaponBase weapon, float time)
	{
		// During a top attack, only the bottom part is blocked.
		shieldBlockWeapon.OverrideWeaponVolume(bottomBlockVolume);
	}
	
	void shieldTopWeapon_OnWeaponStartExitFiring (WeaponBase weapon, float time)
	{
		shieldBlockWeapon.OverrideWeaponVolume(fullBlockVolume);
	}
}
