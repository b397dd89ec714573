/*
 * Hits targets inside a trigger volume instead of spawning objects. The DoFiring coroutine marks
 * the weapon as firing, waits out the fire delay, spends ammo and turns the volume on. It then
 * hits once at once when hitOnFireStarted is set. Otherwise it holds while the trigger stays down,
 * and with auto-fire it hits every fireTime interval until time, ammo or the trigger runs out.
 * Target-enter events also hit at once while firing, and owner death forces a last hit. The
 * coroutine and the event handlers share damageMod, prevFireCount and fireDelayTimer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class WeaponVolume : WeaponBase {
	public delegate void OnWeaponVolumeTargetEvent(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, bool entered);
    public event OnWeaponVolumeTargetEvent OnWeaponVolumeTargetChanged;

	public VolumeForWeaponBase volume;
	public float firingDuration;
	public bool hitOnFireStarted = false;
	public bool killSelf = false;
	
	protected int prevFireCount;

	protected float damageMod;
	protected float fireDelayTimer;
	

	public override void StopWeapon() {
		// Resetting the target list when stopping lets the next firing start from the volume's
		// current contents.
		base.StopWeapon();
		if(volume != null) {
			volume.InitTargetList(owner);
		}
	}

	public override void Init() {
		base.Init();
		if (volume != null) {
			// Removing before adding keeps each handler attached once, even if Init runs again.
			volume.onTargetEnter -= OnTargetEnter;
			volume.onTargetEnter += OnTargetEnter;
			
			volume.onTargetExit -= OnTargetExit;
			volume.onTargetExit += OnTargetExit;
			
			volume.InitTargetList(owner);
		}
		
		if (EntityOwner != null) {
			EntityOwner.onBeforeDied -= OnBeforeOwnerDied;
			EntityOwner.onBeforeDied += OnBeforeOwnerDied;
		}
	}
	
	protected bool OnBeforeOwnerDied(EntityController controller) {
		if (CurrentState == WeaponState.FIRING) {
			if (volume != null) {
				// Targets are refreshed first so the last hit reaches whoever overlaps the volume
				// at the moment of death.
				volume.ForceUpdateTargets();
			}

			DoWeaponFire(prevFireCount++, damageMod);
		}
		
		return false;
	}
	
	protected virtual void OnDestroy() {
		if (volume != null) {
			volume.onTargetEnter -= OnTargetEnter;
			volume.onTargetExit -= OnTargetExit;
		}
		if (EntityOwner != null) {
			EntityOwner.onBeforeDied -= OnBeforeOwnerDied;
		}
	}

	protected override IEnumerator DoFiring(float _damageMod) {
		damageMod = _damageMod;
		prevFireCount = 0;
		float timer = 0.0f;
		
		currentState = WeaponState.FIRING;
		NotifyFiring();	

		float delay = FireDelay;
		if (delay > 0.0f) {
			yield return StartCoroutine(WaitForScaledTime(delay));
		}

		// Ammo is spent once before the volume activates, and its result later decides whether the
		// auto-fire loop runs at all.
		bool afterAmmoResult = ExpendAmmo();
		
		if (volume != null) {
			volume.SetVolumeActive(true);
		}

		if (hitOnFireStarted) {
			if (volume != null && volume.HasTargets()) {
				SelectTargets();
				DoWeaponFire(prevFireCount++, damageMod);
			}
		}
		else {
			// A firingDuration of 0 means no time limit. With auto-fire the hold ends as soon as
			// the volume has targets, and the loop below takes over.
			while (isTryingToFire && (firingDuration == 0.0f || timer < firingDuration)) {
				if (stats.canAutoFire && volume != null && volume.HasTargets()) {
					break;
				}
				
				yield return null;
				
				if (owner) {
					// Time comes from the owner's update time when an owner exists, so timing
					// follows the owner's clock rather than the raw frame time.
					timer += owner.GetUpdateTime();
				}
				else {
					timer += Time.deltaTime;
				}
			}
		}

		isTryingToFire = afterAmmoResult;

		if (stats.canAutoFire && volume != null) {
			// Example: fireTime 0.5 and firingDuration 2, with a target already inside and the
			// hold loop ending at once. Hits fall at about 0.5, 1.0, 1.5 and 2.0 seconds, and then
			// timer reaches the limit and the loop ends.
			while (isTryingToFire && (firingDuration == 0.0f || timer < firingDuration)) {
				if (fireTime != null && fireTime.FloatValue > 0.0f) {
					fireDelayTimer = fireTime.FloatValue;
					// OnTargetEnter can reset fireDelayTimer while this wait runs, restarting the
					// interval after the first target enters.
					while (isTryingToFire && fireDelayTimer > 0.0f) {
						if(owner != null) {
							fireDelayTimer -= owner.GetUpdateTime();
							timer += owner.GetUpdateTime();
						}
						else {
							fireDelayTimer -= Time.deltaTime;
							timer += Time.deltaTime;
						}
						
						yield return null;
					}
				}
				else {
					yield return null;
				}
				
				// A dead owner ends the loop without another hit.
				if (owner != null && owner.health.IntValue <= 0) {
					isTryingToFire = false;
				}
				
				if (isTryingToFire) {
					// Ammo is spent on every pass, even when the volume is empty and no hit
					// follows.
					isTryingToFire = ExpendAmmo();
					if (volume.HasTargets()) {
						SelectTargets();
						DoWeaponFire(prevFireCount++, damageMod);
					}
				}
				
				if (fireTime != null && fireTime.FloatValue > 0.0f) {
					// The wait above has already added its time.
				}
				else if (owner) {
					timer += owner.GetUpdateTime();
				}
				else {
					timer += Time.deltaTime;
				}
			}
		}
		
		if (volume != null) {
			volume.SetVolumeActive(false);
		}
		isTryingToFire = false;
	}
	
	public override HashSet<StatBase> GetMyTargets(StatBase.TargetType bufTargetType = StatBase.TargetType.DEFAULT) {
		HashSet<StatBase> preFilteredTargets = base.GetMyTargets(bufTargetType);
        // The base targets are narrowed to what the volume currently holds, so volume must be set
        // before this is called.
        preFilteredTargets.IntersectWith(volume.GetTargets());
        return preFilteredTargets;
    }
    
    protected void OnTargetEnter(StatBase stat, Collider collider, VolumeForWeaponBase volume) {
		SelectTargets();
		// Only targets that pass the refreshed filter count; others entering the volume are
		// ignored.
		if (filteredTargetHitList.Contains(stat)) {
			if (owner != null && owner.health.IntValue <= 0) {
				return;
			}
			
			NotifyTargetEnterVoulme(stat as StatCharacter);
			
			if (currentState == WeaponState.FIRING) {
				// When this entry makes the first filtered target, the auto-fire interval restarts
				// so the loop does not strike again right after this immediate hit.
				if(fireTime != null && fireTime.FloatValue > 0f && filteredTargetHitList.Count == 1) {
					fireDelayTimer = fireTime.FloatValue;
				}
				NotifyShot(prevFireCount++);
				DoFireFx();
				DoWeaponHit(stat as StatCharacter, damageMod, null);
				if (killSelf) {
					// With killSelf, the owner's health drops to zero right after its first entry
					// hit.
					Owner.health.SetIntValue(0);
				}
			}
		}
	}
	
	protected void OnTargetExit(StatBase stat, Collider collider, VolumeForWeaponBase volume) {
		// Only a target that was in the filtered list can produce an exit notice.
		if (filteredTargetHitList.Contains(stat)) {
			SelectTargets();
			//recheck target after refreshing... if it is still in the list, don't notify an exit
			if(!filteredTargetHitList.Contains(stat)) {
				NotifyTargetExitVolume(stat as StatCharacter);
			}
		}
	}
	
	public void OverrideWeaponVolume(VolumeForWeaponBase _volume) {
		if(volume != null) {
			volume.onTargetEnter -= OnTargetEnter;
			volume.onTargetExit -= OnTargetExit;
		}
			
		volume = _volume;

		if (volume != null) {
			// Removing before adding keeps handlers single when the same volume is passed in
			// again.
			volume.onTargetEnter -= OnTargetEnter;
			volume.onTargetEnter += OnTargetEnter;
		
			volume.onTargetExit -= OnTargetExit;
			volume.onTargetExit += OnTargetExit;
		}
	}
	
	public void NotifyTargetEnterVoulme(StatCharacter target) {
		// A target that is not a StatCharacter becomes null through the cast and is not reported.
		if(target != null && OnWeaponVolumeTargetChanged != null) {
        	OnWeaponVolumeTargetChanged(Owner, this, target, true);
		}
    }
	
	public void NotifyTargetExitVolume(StatCharacter target) {
		if(target != null && OnWeaponVolumeTargetChanged != null) {
			OnWeaponVolumeTargetChanged(Owner, this, target, false);
		}
	}
}
