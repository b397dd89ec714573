using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(FlashTargetOnHit))]
public class WeaponBase : MonoBehaviour
{
	[HideInInspector]
	public static float globalMeleeRange = 3.0f;

	public delegate void OnWeaponStateEnd(WeaponBase weapon);
	public delegate void OnWeaponStateStart(WeaponBase weapon, float time);
	public delegate void OnWeaponDamaging(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource);
	public delegate void OnWeaponPerShot(WeaponBase weapon, int prevShotCount);

	public enum WeaponState
	{
		RELOADING,
		CHARGE_UP,
		FIRING,
		EXITING_FIRE,
		COOLDOWN,
		IDLE,
		TRACKING = CHARGE_UP,
		BLAST_OFF = EXITING_FIRE,
		EXIT_FIRING = EXITING_FIRE
	}

	protected bool initialized;
	public GameObject prefab;
	public int prefabPoolSize = 3;	// a prefab pool is used mainly for fx prefabs
	protected NPCController npcController; // if (NPCController)EntityOwner

	public bool cooldownEnabled = true;  // flip this to false during GameManager pause (this is set in NPCController)
	protected StatWeapon stats;
	protected WeaponState currentState = WeaponState.IDLE;
	protected bool isTryingToFire;
	protected bool isBusyFiring;
	protected float nextDamageMod = 1.0f;
	protected int currentAmmoCount;
	protected float lostAccuracy;
	public bool canUpdatePosture = true;

	public VfxManager muzzleFlashPrefab;

	public StatBase.StatIntValue damage;
	public StatBase.StatIntValue ammoCost;
	public StatBase.StatIntValue powerCost;
	public StatBase.StatFloatValue accuracy;
	public StatBase.StatFloatValue accuracyCost;
	public StatBase.StatFloatValue accuracyRecovery;
	public StatBase.StatFloatValue range;
	public StatBase.StatFloatValue effRange;
	public StatBase.StatFloatValue reloadTime;
	public StatBase.StatFloatValue chargeTime;
	public StatBase.StatFloatValue cooldownTime;
	public StatBase.StatFloatValue fireTime;
	public StatBase.StatFloatValue fireDelayTime;
	public StatBase.StatFloatValue effectiveRadius;
	public StatBase.StatFloatValue coneAngleDegrees;
	public StatBase.StatFloatValue exitTime;
	public bool aimDuringFiring;

	[SerializeField] protected bool ignoreUnhittable;
	public bool IgnoreUnhittable
	{
		get
		{
			if (GameManager.Instance != null && GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE)
				return false;   // Calling IgnoreUnhittable during Victory Pose to make sure looting isn't blocked by power.

			return ignoreUnhittable;
		}
		set { ignoreUnhittable = value; }
	}

	public bool ignoreForBotEmotes;
	public bool showDangerBotEmoteWhileFiring;

	protected StatBase.StatIntValueTransient power;

	[HideInInspector, SerializeField]
	protected StatCharacter owner;

	public StatCharacter Owner
	{
		get { return owner; }
		set { owner = value; }
	}

	public EntityController EntityOwner { get; set; }

	// This holds targets for reference.
	// GetMyTargets uses the targetType field in WeaponStats (and possibly other field for additional targets) for targets.
	protected List<StatBase> targetListUi;

	// these alias and wrap the one in the targetListUi, just to minimize code changes
	public StatBase Target { get
	{
		if (targetListUi != null && targetListUi.Count > 0)
			return targetListUi[0];
		else
			return null;
	}

		protected set
		{
			// Replaces the whole list with the single value. targetListUi is created in Init, so
			// Init must have run first.
			targetListUi.Clear();
			targetListUi.Add(value);
		}
	}

	protected void SetTargets(IEnumerable<StatBase> _newTargets = null)
	{
		targetListUi.Clear();

		if (_newTargets != null)
			targetListUi.AddRange(_newTargets);
	}
	// end Target and SetTargets

	// list of targets to charge up set from NPC controller or similar.  Used by this class to filter.
	protected List<StatBase> allTargets;
	
	private WeaponAimingHelper aimingHelper;

	protected float chargeUpPercentage;
	protected float cooldownTimer;

	// keeps track of the number of times a weapon has hit a particular StatCharacter during one firing
	protected Dictionary<StatCharacter, int> numHitsThisFireDict = new Dictionary<StatCharacter, int>();
	protected List<StatBase> filteredTargetHitList = new List<StatBase>();

	public bool projectileAccuracyIs2D = true;

	public static string FxPoolName { get { return "WeaponFx"; } }

	public static PrefabSpawnPool FxPool { get
	{
    	return PrefabSpawnPool.GetSpawnPool(FxPoolName);
	}}

	public WeaponState CurrentState { get { return currentState; } }
	/// <summary>
	/// Only busy and COOLDOWN are checked, so this is true during a reload started from idle.
	/// </summary>
	public bool IsReadyToFire { get { return isBusyFiring == false && currentState != WeaponState.COOLDOWN; } }
	/// <summary>
	/// With an ammoCost of 0, this is always true.
	/// </summary>
	public virtual bool HasAmmo { get { return currentAmmoCount >= ammoCost.IntValue; } }
	public virtual bool HasPower { get { return power.IntValue >= powerCost.IntValue; } }
	public virtual float FireInterval { get { return fireTime == null ? 0.0f : fireTime.FloatValue; } }
	public virtual float FireDelay { get { return fireDelayTime == null ? 0.0f : fireDelayTime.FloatValue; } }
	public bool IsTryingToFire { get { return isTryingToFire; } }

	public bool IsBusyFiring { get { return isBusyFiring; } }

	public event OnWeaponStateEnd OnWeaponMissfire;
	public event OnWeaponStateEnd OnWeaponEndCoolDown;
	public event OnWeaponStateEnd OnWeaponFullyCharged;
	public event OnWeaponStateEnd OnWeaponFiring;
	public event OnWeaponStateEnd OnWeaponEndExitFiring;
	public event OnWeaponStateEnd OnWeaponInterrupted;			// called when weapon interrupted in state other than charging or firing
	public event OnWeaponStateEnd OnWeaponChargeUpInterrupted;	// called when weapon interrupted in charging state
	public event OnWeaponStateEnd OnWeaponFiringInterrupted;	// called when weapon interrupted in firing state
	public event OnWeaponStateStart OnWeaponStartChargeUp;
	public event OnWeaponStateStart OnWeaponStartExitFiring;
	public event OnWeaponStateStart OnWeaponStartCoolDown;
	public event OnWeaponDamaging OnWeaponDamagedTarget;
	public event OnWeaponPerShot OnWeaponShot;

	public StatWeapon Stats
	{
		get 
		{
			if (this.stats == null)	// sometimes Awake does not get called before another object wants to get a hold of this object's stats
				Init();
			return stats; 
		}
	}

	public WeaponAimingHelper AimingHelper
	{
		get { return aimingHelper; }
		set { aimingHelper = value; }
	}

	public virtual void StopWeapon()
	{
		isTryingToFire = false;
	}

	// This is used for AI weapon selection.
	public virtual bool WithinRange(StatCharacter weaponTarget)
	{
		float d = GetRangeToTarget(weaponTarget);
		// Here a range of 0 counts every target at any positive distance as out of range.
		if (d > range.FloatValue)
			return false;
		return true;
	}

	protected virtual void Start ()
	{
		Init();
	}

	public virtual void Init()
	{
		// Init can run before Start when another component reads Stats. This flag keeps setup to
		// once, while ResetRuntime below runs on every call.
		if (initialized == false)
		{
			initialized = true;

			if (targetListUi == null)
			{
				targetListUi = new List<StatBase>();
			}

			// find hierarchy parent that has a stat character (vs looking for sibling component and parent hierarchy components)
			if (owner == null)
				owner = SceneUtils.GetComponentInParent<StatCharacter>(this);

			if (EntityOwner == null)
				EntityOwner = SceneUtils.GetComponentInParent<EntityController>(this);
			
			stats = gameObject.GetComponent<StatWeapon>();

			if (stats == null)
			{
			   Debug.LogError("A weapon is spinning up with missing weapon stats or owner stats.", gameObject);
			   return;
			}

			// -1 is passed as the level when there is no owner.
			stats.Init(owner == null ? -1 : owner.level);
			damage = stats.GetIntStatValue(StatWeapon.damageLabel);
			ammoCost = stats.GetIntStatValue(StatWeapon.ammoCostLabel);
			powerCost = stats.GetIntStatValue(StatWeapon.powerCostLabel);
			accuracy = stats.GetFloatStatValue(StatWeapon.accuracyBaseLabel);
			accuracyCost = stats.GetFloatStatValue(StatWeapon.accuracyPerShotLabel);
			accuracyRecovery = stats.GetFloatStatValue(StatWeapon.accuracyCorrectionRateLabel);
			range = stats.GetFloatStatValue(StatWeapon.rangeLabel);
			
			effRange = stats.GetFloatStatValue(StatWeapon.effectiveRangeLabel);
			reloadTime = stats.GetFloatStatValue(StatWeapon.reloadTimeLabel);
			chargeTime = stats.GetFloatStatValue(StatWeapon.chargeTimeLabel);
			cooldownTime = stats.GetFloatStatValue(StatWeapon.cooldownLabel);
			fireTime = stats.GetFloatStatValue(StatWeapon.fireIntervalLabel);
			fireDelayTime = stats.GetFloatStatValue(StatWeapon.fireDelayLabel);
			effectiveRadius = stats.GetFloatStatValue(StatWeapon.effectiveRadiusLabel);
			coneAngleDegrees = stats.GetFloatStatValue(StatWeapon.coneAngleDegreesLabel);
			exitTime = stats.GetFloatStatValue(StatWeapon.exitTimeLabel);

			if (EntityOwner != null)
			{
				EntityOwner.onDied += OnOwnerDied;

				npcController = (EntityOwner as NPCController);
			}

			if (owner != null)
			{
				power = owner.GetIntStatValue(StatCharacter.powerLabel) as StatBase.StatIntValueTransient;
				// Removing before adding keeps a single subscription.
				owner.stunCounter.OnStatChanged -= OnStunValueChanged;
				owner.stunCounter.OnStatChanged += OnStunValueChanged;
			}
			else
			{
				// Without an owner, power stays 0, so any weapon with a positive powerCost
				// misfires on FireWeapon.
				power = new StatBase.StatIntValueTransient();
				power.Init(0);
			}
		} // END if (initialized == false)

		ResetRuntime();
	}

	protected virtual void ResetRuntime()
	{
		isTryingToFire = false;
		isBusyFiring = false;
		currentState = WeaponState.IDLE;
		lostAccuracy = 0.0f;
		if (stats != null)
			currentAmmoCount = stats.ammoCount;
		else
			currentAmmoCount = 0;
	}
	
	protected virtual void OnStunValueChanged(int delta, int newValue, int maxValue)
	{
		// Any positive stun value interrupts with cooldown.
		if (newValue > 0)
			Interrupt(true);
	}

	#region Event Handling
	public void NotifyMissfire()
	{
		if (OnWeaponMissfire != null)
			OnWeaponMissfire(this);
	}

	public void NotifyInterrupted()
	{
		if (OnWeaponInterrupted != null)
			OnWeaponInterrupted(this);
	}

	public void NotifyChargeUpInterrupted()
	{
		if (OnWeaponChargeUpInterrupted != null)
			OnWeaponChargeUpInterrupted(this);
	}

	public void NotifyFiringInterrupted()
	{
		if (OnWeaponFiringInterrupted != null)
			OnWeaponFiringInterrupted(this);
	}

	public void NotifyChargeUp(float time)
	{
		// React blending is turned off for the charge unless aimDuringFiring is set.
		// NotifyEndCoolDown turns it back on.
		if (npcController && !aimDuringFiring)
			npcController.UpdateReactBlend = false;

		if (OnWeaponStartChargeUp != null)
			OnWeaponStartChargeUp(this, time);
	}

	public void NotifyFullyCharged()
	{
		if (OnWeaponFullyCharged != null)
			OnWeaponFullyCharged(this);
	}

	public void NotifyFiring()
	{
		if (OnWeaponFiring != null)
			OnWeaponFiring(this);
	}

	public void NotifyShot(int prevShotCount = 0)
	{
		if (OnWeaponShot != null)
			OnWeaponShot(this, prevShotCount);
	}
	
	public void NotifyDamagedTarget(StatCharacter target, int amount, Component damageSource)
	{
		if (OnWeaponDamagedTarget != null)
			OnWeaponDamagedTarget(owner, this, target, amount, damageSource);
	}

	public void NotifyStartExitFiring(float time)
	{
		if (OnWeaponStartExitFiring != null)
			OnWeaponStartExitFiring(this, time);
	}

	public void NotifyEndExitFiring()
	{
		if (OnWeaponEndExitFiring != null)
			OnWeaponEndExitFiring(this);
	}

	public void NotifyStartCoolDown(float time)
	{
		if (OnWeaponStartCoolDown != null)
			OnWeaponStartCoolDown(this, time);
	}

	public void NotifyEndCoolDown()
	{
		if (npcController)
			npcController.UpdateReactBlend = true;

		if (OnWeaponEndCoolDown != null)
			OnWeaponEndCoolDown(this);
	}
	#endregion

	// right now Bot uses this to prevent firing when about to move, can also force a weapon to not fire, or be available again.  
	// returns true if a weapon state was interrupted by it.
	public virtual bool Interrupt(bool triggerCooldown=false)
	{
		// RELOADING, COOLDOWN and IDLE are not interrupted, so a running reload or cooldown keeps
		// going and this returns false.
		if (currentState == WeaponState.CHARGE_UP || currentState == WeaponState.FIRING || currentState == WeaponState.EXITING_FIRE)
		{
			WeaponState oldState = currentState;
			// This stops every coroutine on this component, including the nested charge, fire,
			// exit and wait coroutines started by FireWeaponCoroutine.
			StopAllCoroutines();
			currentState = WeaponState.IDLE;
			isBusyFiring = false;
			isTryingToFire = false;
			if (triggerCooldown)
			{
				DoStartCooldown();
				// isTryingToFire was cleared above, so ending a zero cooldown here only returns to
				// IDLE and notifies. It cannot restart firing.
				if (cooldownTimer <=0)
					EndCooldown();
 			}
			NotifyInterrupted();
			if (oldState == WeaponState.CHARGE_UP){
				NotifyChargeUpInterrupted();
			} else if (oldState == WeaponState.FIRING) {
				NotifyFiringInterrupted();
			}
			return true;
		}
		return false;
				
	}

	//_target is target, _damageMod is percent damage mod.
	public virtual bool FireWeapon(StatBase _target = null, float damageMod = 1.0f)
	{
		List<StatBase> targettmp = null;
		if (_target != null)
		{
			targettmp = new List<StatBase>();
			targettmp.Add(_target);
		}
		return FireWeapon(targettmp,damageMod);
	}

	public virtual bool FireWeapon(List<StatBase> _targets, float damageMod = 1.0f)
	{
		if (gameObject.activeInHierarchy == false)
			return false; //don't do anything if i'm not around

		// Only power and stun are checked here. Lack of ammo is handled by the reload at the start
		// of the firing coroutine.
		if (HasPower == false || (owner != null && owner.stunCounter.IntValue > 0))
		{
			NotifyMissfire();
			return false;
		}

		allTargets = _targets;

		isTryingToFire = true;
		// A new cycle starts only from IDLE. Otherwise the running loop keeps going because
		// isTryingToFire is set. It picks up the new allTargets on its next shot, since DoFiring
		// reselects targets before every shot.
		if (isBusyFiring == false && currentState == WeaponState.IDLE)
		{
			isBusyFiring = true;
			StartCoroutine(FireWeaponCoroutine(damageMod));
		}
		else
		{
			nextDamageMod = damageMod;	// If the weapon is already firing, set the nextDamageMod to be used in the next firing
		}
		
		return true;
	}
	
	//this function takes a given weapon's type and sorts out the stuff the weapon can't target.
	//Virtual so you can override it in your own class.
	public virtual void FilterTargets(StatWeapon weapStats, List<StatBase> _targets)
	{
		switch (weapStats.fireType)
		{
			case StatWeapon.WeaponFireTypes.CUSTOM:
				Debug.LogError("Custom fire type is set, but weapon has no Custom code or custom derived class."); //should've made this on a derived class
			break;
			case StatWeapon.WeaponFireTypes.MELEE:
				_targets.RemoveAll(FilterTargetsForMeleeWeapon);
			break;
			case StatWeapon.WeaponFireTypes.CONE:
				_targets.RemoveAll(FilterTargetsForConeWeapon);
			break;
			case StatWeapon.WeaponFireTypes.INSTANT_HIT:
			case StatWeapon.WeaponFireTypes.ARCING:
				_targets.RemoveAll(FilterTargetsForRangedWeapon);
			break;
			case StatWeapon.WeaponFireTypes.NONE:
			break;
		}
		
	}


	protected virtual void SelectTargets(List<StatBase> _targets = null)
	{
		// This is just it updates the Target List UI with the passed targets.
		// Make sure the GetMyTargets takes into account the _targets.
		if (_targets != null)
		{
			// A null list keeps the previous targetListUi. The candidates come from GetMyTargets,
			// which uses targetListUi only when the TARGET_LIST flag is set.
			targetListUi.Clear();
			targetListUi.AddRange(_targets);
		}
		
		filteredTargetHitList.Clear();
		filteredTargetHitList.AddRange(GetMyTargets());

		FilterTargets(stats, filteredTargetHitList);
	}

	protected virtual bool FilterTargetsForMeleeWeapon(StatBase s)
	{
		//Melee weapons use sqr distance radiuses for speed
		return (((transform.position) - s.transform.position).sqrMagnitude > globalMeleeRange*globalMeleeRange);
	}

	protected virtual bool FilterTargetsForConeWeapon(StatBase s)
	{
		//Cone weapons are like AoE - they affect an area, and they affect the owner too.
		Vector3 targetPos = s.transform.position;
		// The cone filter uses the entity's Center when there is one. The melee and ranged filters
		// use transform.position.
		EntityControllerBase eBase = s.GetComponent<EntityControllerBase>();
			
		if (eBase != null)
		{
			targetPos = eBase.Center;
		}
			
		
		Vector3 checkDelta = (targetPos - transform.position);
		
		//Get the distance that this thing is away from us and the size of our cone area.
		float centerToNpcDistance = checkDelta.magnitude;
		float radius = effectiveRadius.FloatValue;
		float coneAngle = coneAngleDegrees.FloatValue;
		
		//if it's out of the AoE, immediately discard it as a target - early out
		if (centerToNpcDistance > radius && !Mathf.Approximately(radius, 0.0f))
			return true;
		
		//if the NPC is on top of the user, there's nothing else to check - they're an AoE target.
		if (Mathf.Approximately(centerToNpcDistance, 0.0f))
			return false;

		// if the cone angle is 360 degrees, everything in the radius is an AoE target.
		if (Mathf.Approximately(coneAngle, 360.0f))
			return false;

        // the target is inside the radius: find the angle with the target's position, and if the angle is less than the cone's angle, it's in an AoE too.
        Vector3 fromTarget = checkDelta.normalized;
		float angle = Vector3.Angle(transform.forward, fromTarget);
		
		//if the angle is bigger than our cone angle, it's not in our cone - discard it.
		if (angle > coneAngle)
			return true;
			
		//otherwise it's either a cone target or a target in the radius.
		return false;
	}
	
	protected virtual bool FilterTargetsForRangedWeapon(StatBase s)
	{
		float weaponRange = range.FloatValue;
		// A range of 0 keeps every target.
		if (Mathf.Approximately(0.0f, weaponRange))
			return false;
		
		return (transform.position - s.transform.position).sqrMagnitude > (weaponRange * weaponRange);
	}
	
	public virtual bool DidWeaponHit(StatCharacter weaponTarget)
	{
		// hit count logic used by weapons like ConeWeapon that fire a single shot which may have more than one target to fire upon.
		if (stats is StatWeaponJaltaria && numHitsThisFireDict.ContainsKey(weaponTarget)
			&& numHitsThisFireDict[weaponTarget] >= (stats as StatWeaponJaltaria).maxHitsPerFire.IntValue )
		{
			return false;
		}

		if (weaponTarget is StatCharacterJaltaria && !IgnoreUnhittable
			&& (weaponTarget as StatCharacterJaltaria).unhittable.IntValue > 0)	// character is unhittable
		{
			return false;
		}

		float hitProbability = accuracy.FloatValue;

		//If the weapon has a accuracyCost value that increases the longer it's used for, apply that value here.
		hitProbability -= lostAccuracy;
		// Cost is added after the read, so the first shot uses full accuracy: accuracy 0.9 and
		// accuracyCost 0.1 give 0.9, 0.8, 0.7 on successive calls. It is charged per call, so a
		// shot checked against several targets loses accuracy per target. A target found out of
		// range below still costs accuracy; the two early returns above do not.
		lostAccuracy += accuracyCost.FloatValue;

		//Then check if we're hit, first checking if we are 0 percent chance.
		if (hitProbability < 0.0f)
		{
			return false;
		}
		//target range
		if (range.FloatValue > 0.0f)
		{
			float distance = GetRangeToTarget(weaponTarget);
			if (distance > range.FloatValue)
			{
				return false;
			}
		}
		return (UnityEngine.Random.value < hitProbability);
	}

	protected virtual float GetRangeToTarget(StatCharacter weaponTarget)
	{
		Vector3 fromTarget = weaponTarget.transform.position - transform.position;
		return fromTarget.magnitude;
	}

	public virtual int CalcDamage(StatCharacter weaponTarget, float damageMod, bool actuallyAttackTarget=true)
	{
		if (!initialized)
			Init();
		
		float fullMagnitude = this.damage.IntValue;  //Put base damage on the stack
		int dmg;
		if (fullMagnitude > 0.0f)
		{
			if (owner != null)
			{
				// The percentage bonus applies first, then the flat bonus: base 10, damageBonus
				// 0.2 and damageBonusFlat 3 give 10 * 1.2 + 3 = 15. Returning here skips
				// AttackCharacter, so damage that a bonus drives to zero or below never reaches
				// the target.
				fullMagnitude = fullMagnitude * (1.0f + owner.damageBonus.FloatValue) + owner.damageBonusFlat.IntValue; //OK so adjust the stack for weapon bonuses
				if (fullMagnitude <= 0.0f)
					return 0;
			}
			fullMagnitude *= damageMod;

			float fTotalRange = range.FloatValue;	// using a local variable for the range
			if (fTotalRange > 0.0f)
			{
				float fullTargetLength = (weaponTarget.transform.position - transform.position).magnitude;

				if (fullTargetLength > fTotalRange)
					return 0;

				float effektiveRange = effRange.FloatValue;
				if (fullTargetLength > effektiveRange)
				{
					// Only reached when the distance lies between effRange and range. The return
					// above means effRange is below range here, so the divisor is positive. Damage
					// falls linearly from full at effRange to zero at range: range 20, effRange 10
					// and distance 15 give 1 - 5/10 = 0.5.
					float fRangeDecrement = (1.0f - (fullTargetLength - effektiveRange) / (fTotalRange - effektiveRange)); //damage deterioration deal due to distance
					fullMagnitude = (fullMagnitude * fRangeDecrement); //decrease magnitude by long distance
				}
			}
		}
		// Adding 0.5 before the int cast rounds positive values half up: 12.5 becomes 13, 12.4
		// becomes 12.
		dmg = (int)(0.5f + (fullMagnitude)); 

		//apply it - if we want
		if (weaponTarget != null)
		{
			//apply damage - where we are actually deducting health from
			if (actuallyAttackTarget)
				dmg = weaponTarget.AttackCharacter(Owner, this, dmg); //target takes damage and may return a modified value (real damage application)
		}

		return dmg;
	}

	//this is called when the current ammo count is zero.
	//after that the current ammo count will be restored to stats.ammoCount.
	public void Reload()
	{
		if (isBusyFiring==false && currentState == WeaponState.IDLE)
			StartCoroutine(ReloadCoroutine());
	}
	
	protected virtual IEnumerator WaitForScaledTime(float time)
	{
		// the bot may be in a time dilation zone which modifies both his animation speed and weapon wait times
		// we're doing our own routine here because we don't have a baseline reference for Time.timeScale which is 
		// what Unity Update() calls use.  In the bot time dilation zone, it's supposed to slow down all weapon stuff
		// and animations of the bot and anything he hits with his weapon.
		while (time > 0)
		{
			yield return null;
			// Any positive time waits at least one frame. Counting with the owner's update time
			// lets time dilation stretch weapon waits.
			time -= owner == null ? Time.deltaTime : owner.GetUpdateTime();
		}
	}
	 
	//how to reload?
	protected virtual IEnumerator ReloadCoroutine()
	{
		float time = reloadTime.FloatValue;

		currentState = WeaponState.RELOADING;		
		
		//wait given reload time
		if (time > 0)
			yield return StartCoroutine(WaitForScaledTime(time));
		
		//update ammo count
		currentAmmoCount = stats.ammoCount;

		// A FireWeapon call during RELOADING sets isTryingToFire without starting a cycle, so the
		// cycle starts here with the stored nextDamageMod.
		if (isTryingToFire && isBusyFiring == false)	//if we are told to stop it "isTryingToFire" would be false.
		{
			this.isBusyFiring = true;
			StartCoroutine(FireWeaponCoroutine(nextDamageMod));
		}
		else
		{
			currentState = WeaponState.IDLE;
		}
	}
	
	//wait for charge up time before firing.
	protected virtual IEnumerator DoChargeup()
	{
		float maxTime = 0.0f;
		if (chargeTime != null)
		{
			maxTime = chargeTime.FloatValue;
		}
		chargeUpPercentage = 0.0f;
		currentState = WeaponState.CHARGE_UP;
		NotifyChargeUp(maxTime);
		
		float timer = maxTime;
		while (timer > 0)
		{
			yield return null;
			timer -= owner == null ? Time.deltaTime : owner.GetUpdateTime();
			// Not reached when maxTime is 0, since the loop does not run. With a 2 s charge and
			// 0.5 s elapsed, the timer is 1.5 and the percentage 0.25. The last step can exceed 1
			// when the timer overshoots, but it is set to exactly 1 below before any yield.
			chargeUpPercentage = 1.0f - timer / maxTime;
		}
		chargeUpPercentage = 1.0f;
	}

	protected virtual IEnumerator DoExitTime()
	{
		float exitTimer = 0.0f;

		if (exitTime != null)
			exitTimer = exitTime.FloatValue;

		//say we are in an exit state
		currentState = WeaponState.EXITING_FIRE;
		
		NotifyStartExitFiring(exitTimer);
		
		//wait given exit time
		if (exitTimer > 0.0f)
			yield return StartCoroutine(WaitForScaledTime(exitTimer));
	}


	//attack time
	/// <summary>
	/// This coroutine is in charge of repeatedly firing our weapon per the 'fireType' of the Weapon.
	/// The weapon will fire until isTryingToFire is cleared or it can't auto fire.
	/// </summary>
	/// <returns>The attack.</returns>
	/// <param name="damageMod">Damage mod.</param>
	protected virtual IEnumerator DoFiring(float damageMod)
	{
		///First! Let's fire!
		currentState = WeaponState.FIRING;
		NotifyFiring();

		//Now wait here till my next delay period.
		float delay = FireDelay;
		if (delay > 0)
			yield return StartCoroutine(WaitForScaledTime(delay));

		//keep track of how many shots we've fired and as long as we're trying to shoot and can still shoot, do so.
		int prevFireCount = 0;
		while (isTryingToFire)
		{
			SelectTargets(allTargets);
			
			isTryingToFire = ExpendAmmo();

			// The count is passed before the increment, so the first shot reports 0.
			DoWeaponFire(prevFireCount++, damageMod);
			
			// With canAutoFire false, each FireWeapon call gives one shot.
			if (isTryingToFire == false || stats.canAutoFire==false)
			{ 
				//fire only once (i.e. if a rocket launcher,hold down the mouse button for one shot)
				//or if for some reason we aren't shooting anymore, end this and don't keep firing.
				isTryingToFire = false;
				break;
			}
			else
			{
				//otherwise, wait till our next fire-time.
				float time = 0.0f;
				time = FireInterval;
				
				if (time > 0)
					yield return StartCoroutine(WaitForScaledTime(time));	 
			}
		}
	}

	//Allows external code to override the cooldownTime and cooldown if we're in the middle of it
	public virtual void ForceCooldown(float time)
	{
		// A negative time uses the cooldown stat, or 0.1 if the stat is missing. Zero ends any
		// running cooldown, and a positive value sets that exact time.
		if (time < 0)
		{
			if (cooldownTime != null)
                cooldownTimer = cooldownTime.FloatValue;
			else
                cooldownTimer = 0.1f;
			
			currentState = WeaponState.COOLDOWN;
							//say we are in a cooldown state
			
			NotifyStartCoolDown(cooldownTimer);
		}
		else if (time == 0)
		{
			CancelCooldown();
		}
		else
		{
			currentState = WeaponState.COOLDOWN;
			cooldownTimer = time;
			NotifyStartCoolDown(cooldownTimer);	
		}
	}
	
	// Can be called externally to check if can start firing again (rather than waiting for its timer)
	public virtual void CancelCooldown()
	{
		// Does nothing when no timer is running.
		if (cooldownTimer > 0.0f)
		{
			EndCooldown();
		}
	}
	
	
	protected virtual void DoStartCooldown()
	{
		//say we are in a cooldown state		
		currentState = WeaponState.COOLDOWN;
		cooldownTimer = 0.0f;
		if (cooldownTime != null)
		{
			cooldownTimer = cooldownTime.FloatValue;
		}
		NotifyStartCoolDown(cooldownTimer);
	}

	protected virtual void EndCooldown()
	{
		cooldownTimer = 0.0f;
		currentState = WeaponState.IDLE;
		
		NotifyEndCoolDown();
		//if we are still trying to fire, then FireWeaponCoroutine will be called again.
		if (isTryingToFire && isBusyFiring == false)
		{
			if (HasPower == false || (owner != null && owner.stunCounter.IntValue > 0))
			{
				NotifyMissfire();
				return;
			}
			
			this.isBusyFiring = true;
			StartCoroutine(FireWeaponCoroutine(nextDamageMod));
		}
	}
	
	//fires weapon 
	/// <summary>
	/// When we're trying to fire the weapon, it should dig in here and spend its entire existence charging up, firing, and cooling-down.
	/// Any derived child classes should override parts of this - Charge-up, Fire, whatever.
	/// </summary>
	/// <returns>The weapon coroutine.</returns>
	protected virtual IEnumerator FireWeaponCoroutine(float damageMod)
	{
		// Using a dictionary (cleared here) for the sake of the ConeWeapon child class: keeps track of #of times a weapon has hit a particular
		// StatCharacter - using StatCharacter as a key since StatCharacter totally defines what can be in the allTargets list.
		numHitsThisFireDict.Clear();

		//if we have no ammo, then we need to reload before we can continue.
		if (HasAmmo == false)
			yield return StartCoroutine(ReloadCoroutine());
		
		//wait for charge up period.
		yield return StartCoroutine(DoChargeup());


		yield return StartCoroutine(DoFiring(damageMod));

		//firing has finished, wait for the firing exit
		yield return StartCoroutine(DoExitTime());
		NotifyEndExitFiring();
		
		//start WEAPON cooldown.  Time between manuevers and the next time you can fire.
		DoStartCooldown();

		isBusyFiring = false;

		//Instantly end the weapon's cooldown if it already has passed its cooldown time around now.
		if (cooldownTimer <= 0.0f)
		{
			EndCooldown();
		}
	}
	
	protected virtual void Update()
	{
		//update cooldown timer if we have one and we are in the cooldown state.
		if (cooldownTimer > 0.0f)
		{
			if (cooldownEnabled == true)
			{
				cooldownTimer -= owner == null ? Time.deltaTime : owner.GetUpdateTime();
			}
			else
			{
				// this is to prevent catching up on the cooldown when the NPC unpauses.
				cooldownTimer = 0.0f;
			}

			if (cooldownTimer <= 0.0f)
			{
				EndCooldown();
			}
		}

		//cancel accuracy hit chances over time.
		if (lostAccuracy > 0.0f)
		{
			// Recovery uses unscaled Time.deltaTime, unlike the cooldown and wait timers, which
			// use the owner's update time. A recovery of 0.5 at 0.02 s per frame removes 0.01 per
			// frame.
			float timeSlice = Time.deltaTime * accuracyRecovery.FloatValue;	//the amount we should adjust in this time.
			if (lostAccuracy > timeSlice)
			{
				lostAccuracy -= timeSlice;
			} 
			else
			{
				lostAccuracy = 0.0f;
			}
		}
	}

    /// <summary>
    /// Split into separate methods for
	/// 1. iterating through each of the targets, 2. Performing hit fx on a single hit target
    /// </summary>
    /// <param name="prevFireCount"></param>
    /// <param name="damageMod"></param>
    protected virtual void DoWeaponFire(int prevFireCount, float damageMod)
    {
        // Let anyone know about the number of shots fired this way
        NotifyShot(prevFireCount);

        DoFireFx();

        // for subclasses having a single instance of DoWeaponFire() but possibly multiple targets.  (ConeWeapon uses filteredTargetHitList).
        DoWeaponHit(filteredTargetHitList, damageMod);
    }

    /// <summary>
    /// Responsible for spawning the FX for the weapon every time DoWeaponFire() is called.  Separated out so child classes can do both their 
	/// filtering for potentially more than one target here, and then call this function() once instead of once per target.
    /// </summary>
    protected virtual void DoFireFx()
    {
        // FX - MUZZLE FLASH
        if (muzzleFlashPrefab != null)
        {
			Transform spawnInstance = FxPool.SpawnWithParent(muzzleFlashPrefab.transform, transform);	// VfxManager muzzleFlashPrefab, so its transform has what we need for SpawnWithParent
			VfxManager vfxInstance = spawnInstance.GetComponent<VfxManager>();
			vfxInstance.StartFx(0.0f, transform, FxPool);
        }
    }

    public virtual void ForceHitTarget(StatCharacter weaponTarget, float damageMod, Component damageSource = null, JetPackAbility timeDilationSource = null)
	{
		int deltaHealth = 0;

		//If the target is there, go hit it no matter where it is or if we can 'see' it. I.e. bash!!!
		if (weaponTarget != null)
		{
			deltaHealth = CalcDamage(weaponTarget, damageMod);

			if (timeDilationSource != null)
			{
				// Health is read after CalcDamage has applied the damage, so this is true when the
				// hit killed the target.
				timeDilationSource.StartTimeDilation(weaponTarget.health.IntValue <= 0, false);	// Forcing time dilate off via Jetpack if the hit killed the target
			}
			
			NotifyDamagedTarget(weaponTarget, deltaHealth, damageSource);
		}
	}

	// weaponTargets is a list of targets, can be easily subsetted to just one as well.  Used mostly by Cone weapon.
	public virtual bool DoWeaponHit(List<StatBase> weaponTargets, float damageMod, Component damageSource = null)
	{
		if (damageSource == null)
			damageSource = this;
		
		bool atLeastOneHit = false;
		// Every target is tested, and the result is true when any of them was hit.
		for (int i = weaponTargets.Count - 1; i >= 0; --i)
		{
			StatCharacter weaponTarget = weaponTargets[i] as StatCharacter;
			if (weaponTarget != null)
			{
				atLeastOneHit |= DoWeaponHit(weaponTarget, damageMod, damageSource) ? true : atLeastOneHit;
			}            
		}

		return atLeastOneHit;
	}

	public virtual bool DoWeaponHit(StatCharacter weaponTarget, float damageMod, Component damageSource = null)
	{
		if (damageSource == null)
			damageSource = this;

		// *** Used by some derived classes ***
		// numHitsThisFireDict keeps track of the number of times a weapon has hit a particular StatCharacter - using StatCharacter as a key since
		// StatCharacter totally defines what can be in the allTargets list.
		if ((stats is StatWeaponJaltaria) && (numHitsThisFireDict.ContainsKey(weaponTarget) == false))
		{
			numHitsThisFireDict[weaponTarget] = 0;
		}

		if (weaponTarget != null && DidWeaponHit(weaponTarget))
		{
			int deltaHealth = CalcDamage(weaponTarget, damageMod);
			
			NotifyDamagedTarget(weaponTarget, deltaHealth, damageSource);

			// *** Used by some derived classes ***
			if (stats is StatWeaponJaltaria)
			{
				numHitsThisFireDict[weaponTarget]++;
			}

			return true;
		}
		else
		{
			return false;
		}
	}

	//uses up the correct quantities of the weapon ammo and power.
	public virtual bool ExpendAmmo()
	{
		int powerValue = power.IntValue;
		
		if (currentAmmoCount >= ammoCost.IntValue && powerValue >= powerCost.IntValue)
		{
			int cost = powerCost.IntValue;
			
			if (Owner && cost != 0)
			{
				// The check above uses the unreduced cost, while the deduction uses the reduced
				// one. Cost 10, castingCostReduction 0.25 and castingCostReductionFlat 2 give
				// (int)(0.5 + 7.5) - 2 = 6.
				cost = (int)(0.5f + cost * (1.0f - Owner.castingCostReduction.FloatValue)) - Owner.castingCostReductionFlat.IntValue;
				if (cost < 0)
					cost = 0;
			}
			
			powerValue -= cost;
			
			power.SetIntValue(powerValue);
			
			currentAmmoCount -= ammoCost.IntValue;
		}
		
		// This is judged after the deduction, so false means the next shot cannot be paid for.
		// DoFiring still fires the current shot, then leaves its loop.
		if (currentAmmoCount < ammoCost.IntValue || powerValue < powerCost.IntValue)
			return false;

		return true;
	}

	protected virtual void OnOwnerDied(EntityController controller)
	{

	}

	public virtual void CleanUp()
	{
		if (owner != null)
		{
			owner.stunCounter.OnStatChanged -= OnStunValueChanged;
		}
	}

	///Get a list of targets we can possibly hit from the 'targetType' field. If bufTargetType is not DEFAULT, we override the target type with it.
	public virtual HashSet<StatBase> GetMyTargets(StatBase.TargetType bufTargetType = StatBase.TargetType.DEFAULT)
	{
		//data
		HashSet<StatBase> targets = new HashSet<StatBase>();
		
		// Don't cast to Int right away incase StatBase.TargetType use changes
		int targetTypeInt;
		// DEFAULT in the argument falls back to the stat's targetType, and DEFAULT there falls
		// back to ENEMIES_IN_ZONE. The OWNER and PLAYERS branches read Owner.TeamId, so they need
		// Owner set.
		if (bufTargetType == StatBase.TargetType.DEFAULT)
			targetTypeInt = (int)stats.targetType;
		else
			targetTypeInt = (int)bufTargetType;
		
		// if nothing or default is specified, go with our own enemies in the current zone
		if (targetTypeInt == (int)StatBase.TargetType.DEFAULT)
		{
			targetTypeInt = (int)StatBase.TargetType.ENEMIES_IN_ZONE;
		}
		
		//flags	
		if ((targetTypeInt & (int)StatBase.TargetType.OWNER) != 0)  //This is pseudo-team affiliation condition
		{
			//add members of "this" character's team to the targets
			List<StatBase> teamList = StatCharacter.GetTeamList(Owner.TeamId);
			if (teamList != null) {
				targets.UnionWith(teamList);
			}
		}
		
		//Then, if the owner of the weapon was also there, and they're not supposed to be, remove them from the list.
		if ((targetTypeInt & (int)StatBase.TargetType.SELF) != 0)
		{
			// The SELF step runs after the team union, so the owner is dropped from the team list
			// unless SELF is set. The later PLAYERS and TARGET_LIST unions can add it back.
			targets.Add(Owner);
		}
		else
		{
			targets.Remove(Owner);
		}
		
		//Add player characters not on the 'this' character's team when player targeting is set
		if ((targetTypeInt & (int)StatBase.TargetType.PLAYERS) != 0)  //This is pseudo-user affiliation condition
		{
			//add members of the other team than "this" character's team to the targets
			List<StatBase> notInTeamList = StatCharacter.GetNotInTeamList(Owner.TeamId);
			if (notInTeamList != null) {
				targets.UnionWith(notInTeamList);	
			}
		}

		//THEN: handle instances where we want the given target list.
		if ((targetTypeInt & (int)StatBase.TargetType.TARGET_LIST) != 0)
		{
			if (targetListUi != null) {
				targets.UnionWith(targetListUi);
			}
		}

        //remove any "from the game" entities
        targets.RemoveWhere(isDead);

		return targets;
	}

	private static bool isDead(StatBase statBase)
	{
		// Only living, active StatCharacters survive. Null or destroyed objects, other StatBase
		// types, health of 0 or below and inactive objects are all removed.
		return statBase == null || typeof(StatCharacter).IsAssignableFrom(statBase.GetType()) == false || ((StatCharacter)statBase).health.IntValue <= 0 || statBase.gameObject.activeInHierarchy == false;
	}

	//buf targets type included so external scripts can override this - used for hit-FX.
	public virtual StatBase[] GetMyBufTargets(StatBase.TargetType bufTargetType)
	{
		HashSet<StatBase> myTargets = GetMyTargets(bufTargetType);
		
		StatBase[] bufArray = new StatBase[myTargets.Count];
		// HashSet order is unspecified, so the array order is too.
		myTargets.CopyTo(bufArray);

		return bufArray;
	}

	/// <summary>
	/// Gets the accuracy angle for ranged shot.
	/// </summary>
	/// <returns>x is the pitch rotation about the x-axis, y is the yaw rotation about the y-axis.  For non-Z-up games y is zero.</returns>
	protected virtual Vector2 GetAccuracyAngleForRangedShotInRadians()
	{
		float accuracyForShot = accuracy.FloatValue - lostAccuracy;

		// Accuracy of 1 or more gives no spread and keeps values above 1 away from Acos.
		if (accuracyForShot >= 1.0f)
			return new Vector2(0.0f, 0.0f);

		// This is the spread limit: accuracy 1 gives 0, 0.5 gives about 1.047 radians (60 degrees)
		// and 0 gives pi/2.
		float maxPitchRadians = Mathf.Acos(accuracyForShot);
		if (projectileAccuracyIs2D)
			return new Vector2(UnityEngine.Random.Range(-maxPitchRadians, maxPitchRadians), 0.0f);
		else
			return new Vector2(UnityEngine.Random.Range(-maxPitchRadians, maxPitchRadians), UnityEngine.Random.Range(-maxPitchRadians, maxPitchRadians));
	}

	protected virtual Quaternion GetAccuracyRotationForRangedShot()
	{
		Vector2 angleRadians = GetAccuracyAngleForRangedShotInRadians();

		// Pitch about the x axis applies first, then yaw about y.
		Quaternion rotation = Quaternion.AngleAxis(angleRadians.x * Mathf.Rad2Deg, Vector3.right);

		if (angleRadians.y != 0.0f)
			rotation *= Quaternion.AngleAxis(angleRadians.y * Mathf.Rad2Deg, Vector3.up);

		return rotation;
	}

	#region AI-based questions
	
	public bool IsAimingAtCombatTarget(float thresholdAngle)
	{
		if(EntityOwner!=null && EntityOwner.CombatTarget!=null)
		{
			if(aimingHelper!=null)
			{
				return aimingHelper.IsAimingAtTarget(thresholdAngle);
			}

			if (EntityOwner is NPCController) {
				// The NPC check takes the cosine of the threshold: 30 degrees becomes about 0.866.
				return (EntityOwner as NPCController).IsAimingAtCombatTarget(Mathf.Cos(Mathf.Deg2Rad * thresholdAngle));
			}
		}
		
		return false;
	}

	public bool CanAimAtCombatTarget()
	{
		if(EntityOwner!=null && EntityOwner.CombatTarget!=null)
		{
			if (aimingHelper != null)
			{
				return aimingHelper.CanAimAtTarget;
			} 
			else if (EntityOwner is NPCController) {	// Subclasses of WeaponBase that implement their own firing and aiming logic need to handle their own solutions.
				//NPC's aim immediately roughly at you, since they don't control aiming their animations do.  So return true.
				return true;
			}
		}
		return false;
	}

	#endregion
}
