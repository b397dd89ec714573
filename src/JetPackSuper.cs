/*
 * Charge-and-release jetpack weapon. DoChargeup eases the JetpackSuper time-scale group toward
 * chargeTimeDilationAmount while the state is CHARGE_UP. FinishChargeUp then switches to FIRING
 * and turns the held charge time into damage and move-time multipliers, which sword hits and
 * FinalMoveTime use. Secondary weapon volumes are hooked up in Init and unhooked in CleanUp.
 * Update enables them only while FIRING, and they pass hits on to the base trigger handlers.
 * During the charge, a direction effect and extra transforms can be aimed along a 2D vector.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class JetPackSuper : JetPackBasic
{
	public bool ignoreVolumeHits;

	public float chargeTimeMin = 0.3f;
	public float chargeTimeMax = 3.0f;
	public float chargeDamageModMin = 1;
	public float chargeDamageModMax = 1;
	public float chargeMoveTimeModMin = 1;
	public float chargeMoveTimeModMax = 1;
	
	public virtual float FinalChargeTimeMin
	{
		// The percentage mod applies first, then the flat bonus: chargeTimeMin 0.3 with mod 0.5
		// and flat 0.1 gives 0.3*1.5+0.1 = 0.55.
		get { return chargeTimeMin*(1+OwnerJaltaria.chargeTimeMinMod.FloatValue)+OwnerJaltaria.chargeTimeMinFlat.FloatValue; }
	}
	public virtual float FinalChargeTimeMax
	{
		get { return chargeTimeMax*(1+OwnerJaltaria.chargeTimeMaxMod.FloatValue)+OwnerJaltaria.chargeTimeMaxFlat.FloatValue; }
	}

	private float chargeDamageMod = 1;
	public virtual float ChargeDamageMod
	{
		get { return chargeDamageMod; }
	}
	private float chargeMoveTimeMod = 1;
	public virtual float ChargeMoveTimeMod
	{
		get { return chargeMoveTimeMod; }
	}

	public override float FinalMoveTime
	{
		get { return base.FinalMoveTime*ChargeMoveTimeMod; }
	}
	public bool IsCharging
	{
		get {return currentState == WeaponState.CHARGE_UP;}
	}

	public float chargeTimeDilationAmount = 0.25f;
	public bool useSuperAnimations;
	
	public override bool ShouldStopFiringWhenBlocked
	{
		get{ return false; }
	}

	protected bool isFullyCharged;

	protected override bool IgnoreTriggerVolumeEvents
	{
		get { return ignoreVolumeHits; }
	}
	
	public VolumeForWeaponBase[] secondaryWeaponVolumes;
	
	public override void Init()
	{
		foreach (VolumeForWeaponBase volume in secondaryWeaponVolumes)
		{
			// Each handler is removed before it is added, so only one subscription is kept if Init
			// runs again without CleanUp.
			volume.InitTargetList(stats);
			volume.onTargetEnter -= OnSecondaryVolumeTargetEnter;
			volume.onTargetEnter += OnSecondaryVolumeTargetEnter;
			volume.onTargetExit -= OnSecondaryVolumeTargetExit;
			volume.onTargetExit += OnSecondaryVolumeTargetExit;
		}
		
		base.Init();
	}

	public override void CleanUp()
	{
		foreach (VolumeForWeaponBase volume in secondaryWeaponVolumes)
		{
			volume.onTargetEnter -= OnSecondaryVolumeTargetEnter;
			volume.onTargetExit -= OnSecondaryVolumeTargetExit;
		}
		
		base.CleanUp();
	}

	public void OnSecondaryVolumeTargetEnter(StatBase stats, Collider collider, VolumeForWeaponBase volume)
	{
		// Hits are dropped while the owner is missing or dead, and for targets that are not a
		// living StatCharacterJaltaria.
		if (ignoreVolumeHits ||
			owner == null || 
			owner.health == null || 
			owner.health.IntValue<=0)
			{
				return;
			}

		StatCharacterJaltaria enemyStatChar = stats as StatCharacterJaltaria;

		if (enemyStatChar==null || enemyStatChar.health.IntValue<=0)
		{
			return;
		}

		base.HandleTriggerVolumeEnter(collider, enemyStatChar);
	}
	
	public void OnSecondaryVolumeTargetExit(StatBase stats, Collider collider, VolumeForWeaponBase volume)
	{
		// Exit skips the owner and health checks that enter makes, so a target that dies inside a
		// volume still has its exit passed to the base.
		if (ignoreVolumeHits)
		{
			return;
		}

		StatCharacterJaltaria enemyStatChar = stats as StatCharacterJaltaria;

		if (enemyStatChar==null)
		{
			return;
		}

		base.HandleTriggerVolumeExit(collider, enemyStatChar);
	}
	
	protected override void Update ()
	{
		foreach (VolumeForWeaponBase volume in secondaryWeaponVolumes)
		{
			volume.SetVolumeActive(CurrentState==WeaponBase.WeaponState.FIRING);
		}
		
		base.Update();
	}

	public VfxManager chargeDirectionFx;
	protected VfxManager chargeDirectionFxInstance;
	public Transform[] transformToAim;

	/// <summary>
	/// The loop runs while the state is CHARGE_UP and also while the game is paused, so the group
	/// is cleared only after play resumes following the release.
	/// </summary>
	protected override IEnumerator DoChargeup()
	{
		currentState = WeaponState.CHARGE_UP;
		NotifyChargeUp(99999);
		
		isFullyCharged = false;
		UpdateCharging(chargeTimeMin);
		
		// The group is seeded with the current global scale so that MoveTowards below starts from
		// there instead of jumping.
		TimeScaleManager.SetTimeScale(TimeScaleManager.TimeScale, TimeScaleGroup.JetpackSuper);
		
		while (currentState == WeaponState.CHARGE_UP ||
				GameManager.Instance!=null && GameManager.Instance.CurrentGameState == GameManager.GameState.PAUSED)
		{
			if (GameManager.Instance == null || GameManager.Instance.CurrentGameState == GameManager.GameState.RUNNING)
			{
				float timeScale = TimeScaleManager.GetTimeScale(TimeScaleGroup.JetpackSuper);
				// The scale moves by at most 2 per unscaled second, so easing from 1 to the
				// default 0.25 takes 0.375 s of real time. No change is made while paused.
				TimeScaleManager.SetTimeScale(Mathf.MoveTowards(timeScale, chargeTimeDilationAmount, 2*Time.unscaledDeltaTime),
					TimeScaleGroup.JetpackSuper);
			}			
			
			yield return null;
		}
		
		TimeScaleManager.ClearTimeScale(TimeScaleGroup.JetpackSuper);
	}

	public override bool Interrupt(bool triggerCooldown = false)
	{
		TimeScaleManager.ClearTimeScale(TimeScaleGroup.JetpackSuper);
		return base.Interrupt(triggerCooldown);
	}

	public void FinishChargeUp(float chargeTime = 0f)
	{
		// The group is cleared whether or not a charge was in progress. Only an active charge
		// switches to FIRING and takes the given charge time, which is 0 if omitted.
		TimeScaleManager.ClearTimeScale(TimeScaleGroup.JetpackSuper);

		if (IsCharging)
		{
			currentState = WeaponState.FIRING;

			UpdateCharging(chargeTime);
		}
	}

	public void UpdateCharging(float chargeTime)
	{
		chargeDamageMod = MathUtils.TransposeRange(chargeTime, FinalChargeTimeMin, FinalChargeTimeMax, chargeDamageModMin, chargeDamageModMax);

		chargeMoveTimeMod = MathUtils.TransposeRange(chargeTime, FinalChargeTimeMin, FinalChargeTimeMax, chargeMoveTimeModMin, chargeMoveTimeModMax);

		// The threshold here is the unmodified chargeTimeMax field. isFullyCharged limits the
		// notice to one per charge-up, and a weapon whose max does not exceed its min never sends
		// it.
		if (!isFullyCharged && chargeTime >= chargeTimeMax)
		{
			isFullyCharged = true;

			if (chargeTimeMax > chargeTimeMin)
			{
				NotifyFullyCharged();
			}
		}
	}

	public override bool IsSimulating()
	{
		return isBusyFiring;
	}

	public void ShowChargeDirectionFx()
	{
		if (chargeDirectionFxInstance == null)
		{
			// The effect is spawned only when no instance is held, so repeated calls reuse it. It
			// is attached to the owner's CENTER socket at zero offset.
			Transform instance = FxPool.Spawn(chargeDirectionFx.transform, EntityOwner.Center, default(Quaternion));
			
			chargeDirectionFxInstance = instance.GetComponent<VfxManager>();
			chargeDirectionFxInstance.StartFx(0, null, FxPool);
			
			SceneUtils.AttachToSocket(EntityOwner.transform, Socket.CENTER, chargeDirectionFxInstance.transform);
			chargeDirectionFxInstance.transform.localPosition = Vector3.zero;
		}
	}
	
	public void UpdateChargeDirectionFx(Vector2 direction)
	{
		// direction.y must lie within [-1, 1], as for a unit vector, or Asin gives NaN. For
		// negative x the angle is mirrored: (-0.707, 0.707) gives -45 degrees, which becomes
		// 180+45 = 225 degrees.
		float yaw = -Mathf.Asin(direction.y);
		
		if (direction.x < 0)
		{
			yaw = Mathf.PI - yaw;
		}

		yaw *= Mathf.Rad2Deg;
		
		Quaternion baseFacing = EntityOwner.GetForwardFacing();
		Quaternion rotation = baseFacing * Quaternion.AngleAxis(yaw, Vector3.right);
		
		// ensure we're actually spinning in the right direction
		Vector3 checkVector = rotation * Vector3.forward;
		if (EntityOwner.animController!=null && Vector3.Dot(checkVector, EntityOwner.animController.transform.forward)<0)
		{
			rotation = baseFacing * Quaternion.AngleAxis(180f - yaw, Vector3.right);
		}
		
		if (chargeDirectionFxInstance!=null)
		{
			chargeDirectionFxInstance.transform.rotation = rotation;
		}
	
		foreach (Transform t in transformToAim)
		{
			t.rotation = rotation;
		}
	}
	
	public void HideChargeDirectionFx()
	{
		if (chargeDirectionFxInstance!=null)
		{
			chargeDirectionFxInstance.EndFx(false);
			chargeDirectionFxInstance = null;
		}
	}

	public override void FireSwordOnCollision(StatCharacterJaltaria statChar, float damageMod = 1, bool applyWeaponDamageMultiplier = true)
	{
		// The charge multiplier multiplies into any damageMod the caller passes: a charge of 1.5
		// with damageMod 2 passes 3.
		base.FireSwordOnCollision(statChar, damageMod*ChargeDamageMod, applyWeaponDamageMultiplier);
	}
}
