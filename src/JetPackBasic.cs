using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The dash: firing moves the owner along the swipe for FinalMoveTime at FinalMoveVelocity, then
/// at FinalMoveExitVelocity through the exit time. Enemies met in the owner's jetpack volume while
/// dashing are hit once per dash with the equipped sword; a blocking enemy deflects the dash back.
/// </summary>
public class JetPackBasic : WeaponBase
{
	public float moveVelocity = 20.0f;
	public float moveTime = 0.2f;
	public float moveExitVelocity = 5.0f;
	public float moveDeflectionVelocity = 5.0f;
	public float weaponDamageMultiplier = 1.0f;

	protected bool isDeflected;
	protected HashSet<StatCharacterJaltaria> targetsHitThisDash = new HashSet<StatCharacterJaltaria>();

	/// <summary>
	/// The sword whose damage the dash deals.
	/// </summary>
	public JetPackWeapon EquippedWeapon { get; set; }

	public StatCharacterJaltaria OwnerJaltaria
	{
		get { return Owner as StatCharacterJaltaria; }
	}

	/// <summary>
	/// Time since the current dash started, in the owner's time.
	/// </summary>
	public float TimeIntoSimulation { get; protected set; }

	public virtual float FinalMoveTime
	{
		get { return moveTime; }
	}

	public float FinalMoveVelocity
	{
		get { return moveVelocity; }
	}

	public float FinalMoveExitVelocity
	{
		get { return moveExitVelocity; }
	}

	public float FinalMoveExitTime
	{
		get { return exitTime != null ? exitTime.FloatValue : 0.0f; }
	}

	public float MoveDeflectionVelocity
	{
		get { return moveDeflectionVelocity; }
	}

	public float FinalWeaponDamageMultiplier
	{
		get { return weaponDamageMultiplier; }
	}

	/// <summary>
	/// Whether a blocking enemy ends the dash by deflecting it.
	/// </summary>
	public virtual bool ShouldStopFiringWhenBlocked
	{
		get { return true; }
	}

	protected virtual bool IgnoreTriggerVolumeEvents
	{
		get { return false; }
	}

	/// <summary>
	/// True while the dash (or its exit) is moving the owner.
	/// </summary>
	public virtual bool IsSimulating()
	{
		return isBusyFiring && (currentState == WeaponState.FIRING || currentState == WeaponState.EXITING_FIRE);
	}

	/// <summary>
	/// The dash speed right now. Negative while deflected, e.g. -MoveDeflectionVelocity.
	/// </summary>
	public float Simulate()
	{
		if (isDeflected)
		{
			return -MoveDeflectionVelocity;
		}
		if (currentState == WeaponState.FIRING)
		{
			return FinalMoveVelocity;
		}
		if (currentState == WeaponState.EXITING_FIRE)
		{
			return FinalMoveExitVelocity;
		}
		return 0.0f;
	}

	/// <summary>
	/// Fires the dash at full damage. Being declared here, it is the overload a one-argument call
	/// such as FireWeapon(null) picks.
	/// </summary>
	public bool FireWeapon(StatBase target)
	{
		return FireWeapon(target, 1.0f);
	}

	protected override IEnumerator DoFiring(float damageMod)
	{
		isDeflected = false;
		targetsHitThisDash.Clear();
		TimeIntoSimulation = 0.0f;

		yield return StartCoroutine(base.DoFiring(damageMod));

		// The dash keeps the FIRING state for its whole move time.
		while (TimeIntoSimulation < FinalMoveTime)
		{
			yield return null;
		}
	}

	protected override IEnumerator DoExitTime()
	{
		yield return StartCoroutine(base.DoExitTime());
		isDeflected = false;
	}

	protected override void Update()
	{
		base.Update();
		if (IsSimulating())
		{
			TimeIntoSimulation += owner == null ? Time.deltaTime : owner.GetUpdateTime();
		}
	}

	protected override void ResetRuntime()
	{
		base.ResetRuntime();
		isDeflected = false;
		targetsHitThisDash.Clear();
		TimeIntoSimulation = 0.0f;
	}

	/// <summary>
	/// An enemy entered the owner's jetpack volume. During the dash move (FIRING) it is hit once
	/// per dash, unless it blocks a dash that stops when blocked: then the dash is deflected.
	/// </summary>
	public virtual void HandleTriggerVolumeEnter(Collider collider, StatCharacterJaltaria enemyStatChar)
	{
		if (IgnoreTriggerVolumeEvents || enemyStatChar == null || currentState != WeaponState.FIRING || isDeflected)
		{
			return;
		}
		if (!targetsHitThisDash.Add(enemyStatChar))
		{
			return;
		}
		if (ShouldStopFiringWhenBlocked && enemyStatChar.blocking.IntValue > 0)
		{
			isDeflected = true;
			return;
		}
		FireSwordOnCollision(enemyStatChar);
	}

	/// <summary>
	/// Leaving the volume changes nothing: a target stays hit for the rest of the dash.
	/// </summary>
	public virtual void HandleTriggerVolumeExit(Collider collider, StatCharacterJaltaria enemyStatChar)
	{
	}

	/// <summary>
	/// Hits the target with the equipped sword, scaled by damageMod and, when asked, by
	/// FinalWeaponDamageMultiplier. The sword then slows time for the hit.
	/// </summary>
	public virtual void FireSwordOnCollision(StatCharacterJaltaria statChar, float damageMod = 1, bool applyWeaponDamageMultiplier = true)
	{
		if (EquippedWeapon == null || statChar == null)
		{
			return;
		}
		float mod = applyWeaponDamageMultiplier ? damageMod * FinalWeaponDamageMultiplier : damageMod;
		EquippedWeapon.ForceHitTarget(statChar, mod, this);
		EquippedWeapon.StartTimeDilation(statChar.health.IntValue <= 0);
	}
}
