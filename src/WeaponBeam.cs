/*
 * Keeps one beam object from the shared effects pool alive across the consecutive fire calls of a
 * firing sequence. Charge-up fixes the shot's accuracy rotation and may start a charge effect
 * parented to the weapon. The first fire stops that effect and spawns the beam, and every fire
 * passes the damage modifier to the beam. Exiting firing, interruption, owner death, cleanup and
 * destruction all go through DespawnBeam, which stops the beam, returns it to the pool and clears
 * the field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponBeam : WeaponBase {
	
	public BeamBase beamPrefab;
	protected BeamBase beam;
	public VfxManager chargeEffectPrefab;
	protected VfxManager chargeEffect;
	
	protected Quaternion lastShotAccuracyAdjustment;
	
	public virtual Vector3 FireStartLoc {
		get { return this.transform.position; }
	}
	
	/// <summary>
	/// The owner's current rotation is combined with the deviation captured at charge-up, so the
	/// beam turns with the owner but keeps one fixed inaccuracy per shot.
	/// </summary>
	public virtual Vector3 AimVector {
		get { return EntityOwner.transform.rotation * lastShotAccuracyAdjustment * Vector3.forward; }
	}
	
	public virtual float Range {
		get { return range.FloatValue; }
	}
	
	
	public override void Init() {
		// Guarding the subscriptions keeps a repeated Init from attaching each handler twice.
		if (!initialized) {
			OnWeaponStartChargeUp += OnStartChargeUp;
			OnWeaponStartExitFiring += OnStartExitFiring;
			OnWeaponEndExitFiring += OnEndExitFiring;
		}
		base.Init();
	}

	private void OnSpawnPoolSizeAdjusted(PrefabSpawnPool pool, List<Transform> spawned) {
		foreach (Transform s in spawned) {
			BeamBase ms = s.GetComponent<BeamBase>();
			if (ms != null) {
				ms.Init();
			}
		}
	}
	
	protected void OnDestroy() {
		OnWeaponStartChargeUp -= OnStartChargeUp;
		OnWeaponStartExitFiring -= OnStartExitFiring;
		OnWeaponEndExitFiring -= OnEndExitFiring;
		
		if (beam != null) {
			DespawnBeam();
		}
	}
	
	protected virtual void OnStartChargeUp(WeaponBase weapon, float time) {
		// The deviation is chosen once per charge, before any fire call reads it through
		// AimVector.
		lastShotAccuracyAdjustment = GetAccuracyRotationForRangedShot();
		if (chargeEffectPrefab != null) {
			Transform newFx = FxPool.SpawnWithParent(chargeEffectPrefab.transform, this.transform);
			chargeEffect = newFx.GetComponent<VfxManager>();
			chargeEffect.StartFx(0.0f, this.transform, FxPool);
		}
	}

	protected override void DoWeaponFire(int prevFireCount, float damageMod) {
		NotifyShot(prevFireCount);

		if (chargeEffect != null) {
			chargeEffect.StopAllFx();
			chargeEffect = null;
		}

		// A beam is spawned only for the first fire of a sequence, and only if none is alive;
		// later fires reuse it.
		if (prevFireCount == 0 && beam == null) {
			DoFireFx();
			beam = FxPool.Spawn(beamPrefab.transform).GetComponent<BeamBase>();
		}
		
		beam.Fire(this, damageMod);
	}
	
	protected virtual void OnStartExitFiring(WeaponBase weapon, float time) {
		DespawnBeam();
	}
	
	protected virtual void OnEndExitFiring(WeaponBase weapon) {
	}
	
	public override bool Interrupt(bool triggerCooldown = false) {
		if (beam != null) {
			DespawnBeam();
		}
		return base.Interrupt(triggerCooldown);
	}
	
	protected override void OnOwnerDied( EntityController controller ) {
		base.OnOwnerDied( controller );
		
		if (beam != null) {
			DespawnBeam();
		}
	}
	
	public override void CleanUp() {
		base.CleanUp();
		
		if (chargeEffect != null) {
			chargeEffect.StopAllFx();
			chargeEffect = null;
		}
		if (beam != null) {
			DespawnBeam();
		}
	}
	
	protected void DespawnBeam() {
		// The null check makes repeated calls harmless, since several exit paths may call this for
		// the same beam.
		if (beam != null) {
			beam.StopFire();
			PrefabSpawnPool.DespawnFromPool(WeaponBase.FxPoolName, beam.transform);
			beam = null;
		}
	}
}
