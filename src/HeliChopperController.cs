/*
 * Boss controller for a chopper with two laser turrets, a claw weapon and a missile barrage. Every
 * LateUpdate it aims each turret at the combat target, but only inside a cone around a base
 * orientation, and records whether that turret may fire. StartSweepLasers builds rotation paths
 * from the spawn metadata's nav points and starts a coroutine that owns both turrets. While it
 * runs, the shared sweepLasersActive flag suspends auto-aim and forces both CanFire properties to
 * false. Claw hits are captured through an event hooked in Init and unhooked in CleanUp. Armor
 * buff groups are re-evaluated 0.1 s after Init and after every health change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeliChopperController : BossController
{
	// Weapon
	public WeaponProjectileJaltaria missileBarrageWeapon;
	public WeaponVolumeJALTARIA clawWeapon;

	// Lasers
	public Transform leftTurret;
	public Transform rightTurret;
	public WeaponBase leftTurretWeapon;
	public WeaponBase rightTurretWeapon;
	/// <summary>
	/// Degrees allowed between the direction to the target and the turret's base orientation;
	/// beyond this the turret turns back to rest instead of tracking.
	/// </summary>
	public float turretMaxRotationAngle = 90.0f;
	/// <summary>
	/// Degrees per second; it is scaled by Time.deltaTime, so at 180 and 60 fps a turret turns at
	/// most 3 degrees per frame.
	/// </summary>
	public float turretRotationSpeed = 180.0f;
	/// <summary>
	/// Local rotations that face a turret along the boss's forward direction; the left and right
	/// values mirror each other with yaw and roll signs flipped.
	/// </summary>
	protected static readonly Quaternion leftTurretBaseRotation = Quaternion.Euler(0.0f, -110.0f, -90.0f);
	protected static readonly Quaternion rightTurretBaseRotation = Quaternion.Euler(0.0f, 110.0f, 90.0f);
	/// <summary>
	/// Local rotations that a turret returns to when the target lies outside its allowed cone.
	/// </summary>
	protected static readonly Quaternion leftTurretRestRotation = Quaternion.Euler(65.0f, -145.0f, -125.0f);
	protected static readonly Quaternion rightTurretRestRotation = Quaternion.Euler(65.0f, 145.0f, 125.0f);
	private bool areIdleLasersEnabled = true;
	/// <summary>
	/// Ensures the "_Controlled" suffix is appended to the turret names only once.
	/// </summary>
	protected bool turretTransformsRenamed = false;
	/// <summary>
	/// Point each turret last aimed at; it is frozen while that turret's weapon charges or fires,
	/// so the shot goes where it was aimed.
	/// </summary>
	protected Vector3 leftTurretLastTargetPosition;
	protected Vector3 rightTurretLastTargetPosition;
	private bool clawWeaponHit = false;
	private bool leftTurretCanFire = false;
	private bool rightTurretCanFire = false;
	private bool sweepLasersActive = false;
	/// <summary>
	/// Degrees per second for the sweep, taken from StartSweepLasers and used in place of
	/// turretRotationSpeed once the sweep is firing.
	/// </summary>
	private float sweepLasersSpeed = 0.0f;
	/// <summary>
	/// World rotations, one per sweep nav point; index 0 is the starting pose, and each entry is
	/// recomputed every frame from the turret's current position.
	/// </summary>
	private List<Quaternion> leftSweepLaserRotations = new List<Quaternion>();
	private List<Quaternion> rightSweepLaserRotations = new List<Quaternion>();

	//Upgradeable stuff
	public GameObject armorAttachment;
	public BufGroup[] armorBufGroups;

	/// <summary>
	/// Mutually exclusive trigger sets; ActivateForwardTriggers and ActivateSideTriggers each
	/// enable one list and disable the other.
	/// </summary>
	public List<TriggerState> forwardFacingTriggers = new List<TriggerState>();
	public List<TriggerState> sideFacingTriggers = new List<TriggerState>();

	public bool ClawWeaponHit { get { return clawWeaponHit; } set { clawWeaponHit = value; } }
	/// <summary>
	/// True only when no sweep is running, the last LateUpdate found the target inside this
	/// turret's cone, and the weapon reports it is ready.
	/// </summary>
	public bool LeftTurretCanFire { get { return !SweepLasersActive && leftTurretCanFire && leftTurretWeapon.IsReadyToFire; } }
	public bool RightTurretCanFire { get { return !SweepLasersActive && rightTurretCanFire && rightTurretWeapon.IsReadyToFire; } }
	public bool SweepLasersActive { get { return sweepLasersActive; } }

	public HeliChopperSpawnMetaData MySpawnMetaData
	{
		get { return spawnMetaData as HeliChopperSpawnMetaData; }
	}
	public bool AreIdleLasersEnabled { get { return areIdleLasersEnabled; } set { areIdleLasersEnabled = value; } }

	protected override void Awake()
	{
		base.Awake();

		if (!turretTransformsRenamed)
		{
			turretTransformsRenamed = true;
			if (leftTurret != null)
			{
				leftTurret.name += "_Controlled";
			}
			if (rightTurret != null)
			{
				rightTurret.name += "_Controlled";
			}
		}
	}

	public override void Init()
	{
		base.Init();

		// Without HeliChopper metadata, either null or another type, the missile target, the claw
		// hook and the armor update are all skipped.
		if (MySpawnMetaData == null)
		{
			return;
		}

		if (missileBarrageWeapon != null && MySpawnMetaData != null)
		{
			missileBarrageWeapon.HomingTargetNavPoint = MySpawnMetaData.missileBarrageNavPoint;
		}
		if (clawWeapon != null)
		{
			// Removing before adding keeps repeated Init calls from registering the handler twice,
			// which would make a single hit fire it more than once.
			clawWeapon.OnWeaponDamagedTarget -= OnClawWeaponHitTarget;
			clawWeapon.OnWeaponDamagedTarget += OnClawWeaponHitTarget;
		}
		// Invoke looks the method up by name string, so renaming UpdateArmorBufGroups stops this
		// call without a compile error.
		Invoke("UpdateArmorBufGroups", 0.1f);
		
	}

	public override void CleanUp()
	{
		base.CleanUp();
		if (clawWeapon != null)
		{
			clawWeapon.OnWeaponDamagedTarget -= OnClawWeaponHitTarget;
		}
	}

	void OnClawWeaponHitTarget(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
	{
		// Only ever sets the flag; clearing it is left to whoever uses the ClawWeaponHit setter.
		clawWeaponHit = true;
	}


	protected override void OnHealthChanged(int delta, int newValue, int maxValue)
	{
		base.OnHealthChanged(delta, newValue, maxValue);
		// Each health change queues its own delayed call, so several changes within 0.1 s each
		// repeat the same re-evaluation.
		Invoke("UpdateArmorBufGroups", 0.1f);
	}

	protected void UpdateArmorBufGroups()
	{
		if (armorAttachment != null)
		{
			for (int groupIndex = 0; groupIndex < armorBufGroups.Length; ++groupIndex)
			{
				// Null entries in the array are skipped.
				if (armorBufGroups[groupIndex] != null)
				{
					// Buffs stay on only while the armor is active and its nearest NPCController
					// ancestor is this boss; deactivating the armor or parenting it under another
					// NPC turns them off.
					bool bufEnabled = armorAttachment.activeInHierarchy && armorAttachment.GetComponentInParent<NPCController>() == this;
					armorBufGroups[groupIndex].IsBufGroupEnabled = bufEnabled;
				}
			}
		}
	}

	protected override void LateUpdate()
	{
		base.LateUpdate();

		// The sweep coroutine drives the turrets itself, so auto-aim stands aside to avoid
		// fighting it for their rotation.
		if (SweepLasersActive)
		{
			return;
		}

		// With no target, both turrets hold their current rotation and the can-fire flags keep
		// their previous values.
		if (CombatTarget != null)
		{
			leftTurretLastTargetPosition = UpdateTurretAutoAiming(leftTurret, leftTurretWeapon, leftTurretBaseRotation, leftTurretRestRotation, leftTurretLastTargetPosition, out leftTurretCanFire);
			rightTurretLastTargetPosition = UpdateTurretAutoAiming(rightTurret, rightTurretWeapon, rightTurretBaseRotation, rightTurretRestRotation, rightTurretLastTargetPosition, out rightTurretCanFire);
		}
	}

	/// <summary>
	/// Turns one turret at most rotationSpeed degrees toward the target or its rest pose, and
	/// returns the target point for the caller to store. turretCanFire is true only when the target
	/// lies inside the cone.
	/// </summary>
	protected Vector3 UpdateTurretAutoAiming(Transform turret, WeaponBase turretWeapon, Quaternion baseRotation, Quaternion restRotation, Vector3 lastTargetPosition, out bool turretCanFire)
	{
		turretCanFire = false;
		if (turret != null)
		{
			//Update the turret's last target position only while the turret is not charging up or firing.
			// While charging up or firing, the last target position is kept so the laser/projectile fires in the correct position.
			bool isTurretActive = turretWeapon.CurrentState == WeaponBase.WeaponState.CHARGE_UP || turretWeapon.CurrentState == WeaponBase.WeaponState.FIRING;
			if (!isTurretActive)
			{
				lastTargetPosition = CombatTarget.Center;
			}

			// The turret's local rotation is overwritten temporarily just below; this keeps the
			// real orientation to rotate from.
			Quaternion originalTurretRotation = turret.transform.rotation; // Save original turret rotation so turret can face direction it should move towards
			Quaternion targetTurretRotation = Quaternion.LookRotation((lastTargetPosition - turret.position).normalized); // This is the rotation to face the target

			// Local turret rotation of 0 will actually face the forward direction of the boss
			turret.transform.localRotation = baseRotation; // Temporarily set turret to aim forward so we can check the globally-oriented rotation
			// Setting the local base rotation and reading the world rotation back turns
			// baseRotation into world space, which includes the boss's current facing.
			baseRotation = turret.transform.rotation;

			// Example: with a target 100 degrees off the base direction and turretMaxRotationAngle
			// at 90, the turret heads back to rest.
			float originalTargetRotationAngle = Quaternion.Angle(targetTurretRotation, baseRotation);

			float rotationSpeed = turretRotationSpeed * Time.deltaTime;

			if (originalTargetRotationAngle > turretMaxRotationAngle)
			{
				// Don't allow target position to move too far away from rest position, otherwise it just stops moving back to
				// rest position and appears "stuck"
				turret.transform.localRotation = restRotation; // Temporarily set turret to its rest rotation so we can check the globally-oriented rotation
				// The same local-to-world conversion as for baseRotation; the turret.rotation
				// assignment on the next line replaces the temporary pose.
				restRotation = turret.transform.rotation;
				turret.rotation = Quaternion.RotateTowards(originalTurretRotation, restRotation, rotationSpeed);

				// An out-of-cone target interrupts any shot in progress, and turretCanFire stays
				// false.
				if (turretWeapon.IsBusyFiring)
				{
					turretWeapon.Interrupt();
				}
			}
			else
			{
				turret.rotation = Quaternion.RotateTowards(originalTurretRotation, targetTurretRotation, rotationSpeed);
				// This is set even before the turret fully faces the target, because being inside
				// the cone is enough.
				turretCanFire = true;
			}
		}
		return lastTargetPosition;
	}

	public void StartSweepLasers(float sweepSpeed)
	{
		// Start positions are captured once here; the coroutine later recomputes each rotation
		// from the turret's live position.
		Vector3 leftTurretLaserSocketPosition = leftTurret.position;
		Vector3 rightTurretLaserSocketPosition = rightTurret.position;

		//Build the list of left turret rotations to use while firing the sweep lasers
		leftSweepLaserRotations.Clear();
		// Both point arrays must hold at least one entry, because the coroutine always reads index
		// 0. Each point acquires a new target position before its rotation is computed.
		for (int i = 0; i < MySpawnMetaData.leftSweepLaserPoints.Length; ++i)
		{
			MySpawnMetaData.leftSweepLaserPoints[i].AcquireNewTargetPosition();
			leftSweepLaserRotations.Add(Quaternion.LookRotation((MySpawnMetaData.leftSweepLaserPoints[i].TargetPosition - leftTurretLaserSocketPosition).normalized));
		}

		//Build the list of right turret rotations to use while firing the sweep lasers
		rightSweepLaserRotations.Clear();
		for (int i = 0; i < MySpawnMetaData.rightSweepLaserPoints.Length; ++i)
		{
			MySpawnMetaData.rightSweepLaserPoints[i].AcquireNewTargetPosition();
			rightSweepLaserRotations.Add(Quaternion.LookRotation((MySpawnMetaData.rightSweepLaserPoints[i].TargetPosition - rightTurretLaserSocketPosition).normalized));
		}

		sweepLasersSpeed = sweepSpeed;
		// Started by name string, so stopping it would need StopCoroutine with the same name.
		StartCoroutine("UpdateSweepLasers");
	}

	protected IEnumerator UpdateSweepLasers()
	{
		// Set before anything else so LateUpdate and the CanFire properties stop at once.
		sweepLasersActive = true;
		leftTurretWeapon.Interrupt();
		rightTurretWeapon.Interrupt();

		//Wait until the turrets are finished firing their current set of lasers
		while (leftTurretWeapon.IsBusyFiring || rightTurretWeapon.IsBusyFiring)
		{
			yield return null;
		}

		//Rotate the turrets into position to begin firing the sweep lasers
		bool leftTurretReady = false;
		bool rightTurretReady = false;
		// Each frame, each turret that is not yet ready turns toward sweep point 0 at normal
		// turret speed. A turret that reports it has reached the point is left alone while the
		// other catches up.
		while (!leftTurretReady || !rightTurretReady)
		{
			if (!leftTurretReady)
			{
				leftSweepLaserRotations[0] = Quaternion.LookRotation((MySpawnMetaData.leftSweepLaserPoints[0].TargetPosition - leftTurret.position).normalized);
				MathUtils.RotateWithOverflow(leftTurret, leftTurret.rotation, leftSweepLaserRotations[0], turretRotationSpeed * Time.deltaTime, out leftTurretReady);
			}
			if (!rightTurretReady)
			{
				rightSweepLaserRotations[0] = Quaternion.LookRotation((MySpawnMetaData.rightSweepLaserPoints[0].TargetPosition - rightTurret.position).normalized);
				MathUtils.RotateWithOverflow(rightTurret, rightTurret.rotation, rightSweepLaserRotations[0], turretRotationSpeed * Time.deltaTime, out rightTurretReady);
			}
			yield return null;
		}

		//Wait for the turrets to finish charging before firing the lasers
		while (!leftTurretWeapon.IsReadyToFire || !rightTurretWeapon.IsReadyToFire)
		{
			yield return null;
		}

		//Fire the lasers
		leftTurretWeapon.FireWeapon();
		rightTurretWeapon.FireWeapon();
		// Until both weapons are actually in FIRING, the turrets keep tracking point 0 so the
		// beams start on it.
		while (leftTurretWeapon.CurrentState != WeaponBase.WeaponState.FIRING || rightTurretWeapon.CurrentState != WeaponBase.WeaponState.FIRING)
		{
			//We're still rotating the turrets into place, so keep them locked onto their shooting points
			leftSweepLaserRotations[0] = Quaternion.LookRotation((MySpawnMetaData.leftSweepLaserPoints[0].TargetPosition - leftTurret.position).normalized);
			MathUtils.RotateWithOverflow(leftTurret, leftTurret.rotation, leftSweepLaserRotations[0], turretRotationSpeed * Time.deltaTime, out leftTurretReady);

			rightSweepLaserRotations[0] = Quaternion.LookRotation((MySpawnMetaData.rightSweepLaserPoints[0].TargetPosition - rightTurret.position).normalized);
			MathUtils.RotateWithOverflow(rightTurret, rightTurret.rotation, rightSweepLaserRotations[0], turretRotationSpeed * Time.deltaTime, out rightTurretReady);

			yield return null;
		}

		//Continue rotating the turrets until all the sweep laser points have been used
		int leftTurretRotationIndex = 1;
		int rightTurretRotationIndex = 1;
		// Runs until both turrets have used all their points; a turret that finishes first stays
		// still while the other continues.
		while (leftTurretRotationIndex < leftSweepLaserRotations.Count || rightTurretRotationIndex < rightSweepLaserRotations.Count)
		{
			if (leftTurretRotationIndex < leftSweepLaserRotations.Count)
			{
				float overflowRotation = 0.0f;
				int numLoops = 0;
				// Repeats while the returned overflow is not about zero and points remain, so one
				// frame's turn can pass through more than one point. It is capped at 5 passes per
				// frame.
				do
				{
					bool reachedRotation = false;
					leftSweepLaserRotations[leftTurretRotationIndex] = Quaternion.LookRotation((MySpawnMetaData.leftSweepLaserPoints[leftTurretRotationIndex].TargetPosition - leftTurret.position).normalized);
					overflowRotation = MathUtils.RotateWithOverflow(leftTurret, leftTurret.rotation, leftSweepLaserRotations[leftTurretRotationIndex], sweepLasersSpeed * Time.deltaTime, out reachedRotation);
					if (reachedRotation)
					{
						++leftTurretRotationIndex;
					}
					++numLoops;
				} while (!Mathf.Approximately(overflowRotation, 0.0f) && leftTurretRotationIndex < leftSweepLaserRotations.Count && numLoops < 5);
			}

			if (rightTurretRotationIndex < rightSweepLaserRotations.Count)
			{
				float overflowRotation = 0.0f;
				int numLoops = 0;
				do
				{
					bool reachedRotation = false;
					rightSweepLaserRotations[rightTurretRotationIndex] = Quaternion.LookRotation((MySpawnMetaData.rightSweepLaserPoints[rightTurretRotationIndex].TargetPosition - rightTurret.position).normalized);
					overflowRotation = MathUtils.RotateWithOverflow(rightTurret, rightTurret.rotation, rightSweepLaserRotations[rightTurretRotationIndex], sweepLasersSpeed * Time.deltaTime, out reachedRotation);
					if (reachedRotation)
					{
						++rightTurretRotationIndex;
					}
					++numLoops;
				} while (!Mathf.Approximately(overflowRotation, 0.0f) && rightTurretRotationIndex < rightSweepLaserRotations.Count && numLoops < 5);
			}

			yield return null;
		}

		// Auto-aim and the CanFire properties resume on the next LateUpdate once the flag is
		// cleared.
		leftTurretWeapon.StopWeapon();
		rightTurretWeapon.StopWeapon();
		sweepLasersActive = false;
	}

	/// <summary>
	/// Enables the forward-facing triggers and disables the side-facing ones.
	/// </summary>
	public void ActivateForwardTriggers()
	{
		for (int i = 0; i < forwardFacingTriggers.Count; ++i)
		{
			forwardFacingTriggers[i].triggerEnabled = true;
		}
		for (int i = 0; i < sideFacingTriggers.Count; ++i)
		{
			sideFacingTriggers[i].triggerEnabled = false;
		}
	}

	/// <summary>
	/// Enables the side-facing triggers and disables the forward-facing ones.
	/// </summary>
	public void ActivateSideTriggers()
	{
		for (int i = 0; i < forwardFacingTriggers.Count; ++i)
		{
			forwardFacingTriggers[i].triggerEnabled = false;
		}
		for (int i = 0; i < sideFacingTriggers.Count; ++i)
		{
			sideFacingTriggers[i].triggerEnabled = true;
		}
	}
}
