/*
 * Adds this game's combat stats on top of StatCharacter: InitStats registers the labels,
 * CacheStats fetches each stat's value object into a typed field, and ResetRuntime zeroes the
 * transient counters and refills the time-slow pool. The value fields stay null until CacheStats
 * has run, and ResetRuntime returns early while IsReady is false. Every AttackCharacter overload
 * funnels into AttackCharacterJaltaria, which checks the unhittable counter and lets the owning
 * entity adjust the damage before the base class applies it. Changing Posture raises
 * OnPostureChanged with the posture it replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Character stats of this game: postures and the slam/weaken/stun/block counters behind them,
/// knockback, time slowing and the other combat modifiers.
/// </summary>
public class StatCharacterJaltaria : StatCharacter
{
	/// <summary>
	/// Handlers get the old posture as an argument and read the new one from character.Posture.
	/// </summary>
	public delegate void OnPostureChangedHandler(StatCharacterJaltaria character, CharacterPosture previousPosture);

	public static readonly StatInfo slammedLabel = new StatInfo("slammed", TypeCode.Int32, true);
	public static readonly StatInfo weakenedLabel = new StatInfo("weakened", TypeCode.Int32, true);
	public static readonly StatInfo blockedLabel = new StatInfo("blocked", TypeCode.Int32, true);
	public static readonly StatInfo blockingLabel = new StatInfo("blocking", TypeCode.Int32, true);
	public static readonly StatInfo collidingLabel = new StatInfo("colliding", TypeCode.Int32, true);
	public static readonly StatInfo unhittableLabel = new StatInfo("unhittable", TypeCode.Int32, true);
	public static readonly StatInfo knockbackResistLabel = new StatInfo("knockbackResist", TypeCode.Single);
	public static readonly StatInfo knockbackDampeningLabel = new StatInfo("knockbackDampening", TypeCode.Single);
	public static readonly StatInfo timeModLabel = new StatInfo("timeMod", TypeCode.Single, true);
	public static readonly StatInfo maxTimeSlowPoolLabel = new StatInfo("maxTimeSlowPool", TypeCode.Int32);
	/// <summary>
	/// timeSlowPool is bound to maxTimeSlowPool, and ResetRuntime refills it to that bound.
	/// </summary>
	public static readonly StatInfo timeSlowPoolLabel = new StatInfoWithMax("timeSlowPool", TypeCode.Int32, maxTimeSlowPoolLabel);
	public static readonly StatInfo pickupRadiusBonusLabel = new StatInfo("pickupRadiusBonus", TypeCode.Single);
	public static readonly StatInfo enemyVisionModifierLabel = new StatInfo("enemyVisionModifier", TypeCode.Single, false, 1.0f);
	public static readonly StatInfo shieldLabel = new StatInfo("shield", TypeCode.Int32);
	public static readonly StatInfo rotationSpeedLabel = new StatInfo("rotationSpeed", TypeCode.Single);
	public static readonly StatInfo chargeTimeMinModLabel = new StatInfo("chargeTimeMinMod", TypeCode.Single);
	public static readonly StatInfo chargeTimeMinFlatLabel = new StatInfo("chargeTimeMinFlat", TypeCode.Single);
	public static readonly StatInfo chargeTimeMaxModLabel = new StatInfo("chargeTimeMaxMod", TypeCode.Single);
	public static readonly StatInfo chargeTimeMaxFlatLabel = new StatInfo("chargeTimeMaxFlat", TypeCode.Single);

	/// <summary>
	/// InitStats registers this array and GetStatListByClassAsList appends it, so a new label goes
	/// here and also gets a field filled in CacheStats.
	/// </summary>
	protected static readonly StatInfo[] statCharacterJaltariaEntries = {
		slammedLabel, weakenedLabel, blockedLabel, blockingLabel, collidingLabel, unhittableLabel,
		knockbackResistLabel, knockbackDampeningLabel, timeModLabel, maxTimeSlowPoolLabel, timeSlowPoolLabel,
		pickupRadiusBonusLabel, enemyVisionModifierLabel, shieldLabel,
		rotationSpeedLabel, chargeTimeMinModLabel, chargeTimeMinFlatLabel, chargeTimeMaxModLabel, chargeTimeMaxFlatLabel,
	};

	/// <summary>
	/// Raised only by the Posture setter.
	/// </summary>
	public event OnPostureChangedHandler OnPostureChanged;

	/// <summary>
	/// Indexed by CharacterPosture. A posture whose entry is false waits for the animation to
	/// finish its transition before it becomes current.
	/// </summary>
	public bool[] postureTransitionImmediate = CreateImmediateTransitions();

	/// <summary>
	/// When set, the character's own stats are not overwritten by its meta data.
	/// </summary>
	public bool dontCopyStats = false;

	/// <summary>
	/// These counters are read through the `as` casts in CacheStats, so a stored value of another
	/// type leaves the field null.
	/// </summary>
	[NonSerialized] public StatIntValueTransient slammed;
	[NonSerialized] public StatIntValueTransient weakened;
	[NonSerialized] public StatIntValueTransient blocked;
	[NonSerialized] public StatIntValueTransient blocking;
	[NonSerialized] public StatIntValueTransient colliding;
	[NonSerialized] public StatIntValueTransient unhittable;
	[NonSerialized] public StatFloatValue knockbackResist;
	[NonSerialized] public StatFloatValue knockbackDampening;
	[NonSerialized] public StatFloatValueTransient timeMod;
	[NonSerialized] public StatIntValueTransient timeSlowPool;
	[NonSerialized] public StatFloatValue pickupRadiusBonus;
	[NonSerialized] public StatFloatValue enemyVisionModifier;
	[NonSerialized] public StatIntValue protectionPhysical;
	[NonSerialized] public StatFloatValue rotationSpeed;
	[NonSerialized] public StatFloatValue chargeTimeMinMod;
	[NonSerialized] public StatFloatValue chargeTimeMinFlat;
	[NonSerialized] public StatFloatValue chargeTimeMaxMod;
	[NonSerialized] public StatFloatValue chargeTimeMaxFlat;

	/// <summary>
	/// Only the Posture setter changes this after construction.
	/// </summary>
	private CharacterPosture posture = CharacterPosture.NON_COM;
	private EntityController entityOwner;

	public CharacterPosture Posture
	{
		get { return posture; }
		set
		{
			// Assigning the current posture again raises no event.
			if (posture != value)
			{
				CharacterPosture previous = posture;
				posture = value;
				if (OnPostureChanged != null)
				{
					// The field is already updated, so handlers reading Posture see the new value.
					OnPostureChanged(this, previous);
				}
			}
		}
	}

	/// <summary>
	/// The entity these stats belong to, found once in the parents.
	/// </summary>
	public EntityController EntityOwner
	{
		get
		{
			// The lookup stays cached once found; while no parent has an EntityController it runs
			// again on each access.
			if (entityOwner == null)
			{
				entityOwner = GetComponentInParent<EntityController>();
			}
			return entityOwner;
		}
	}

	private static bool[] CreateImmediateTransitions()
	{
		// Sized by the count of CharacterPosture names, so indexing by a posture fits only while
		// its values run from 0 to that count minus one.
		bool[] immediate = new bool[Enum.GetValues(typeof(CharacterPosture)).Length];
		for (int i = 0; i < immediate.Length; i++)
		{
			// Every posture starts as immediate; entries set to false are the ones that wait.
			immediate[i] = true;
		}
		return immediate;
	}

	public override void InitStats()
	{
		base.InitStats();
		// The base call comes first so inherited entries exist before this class's are added.
		AddStatEntries(statCharacterJaltariaEntries);
	}

	public override void CacheStats()
	{
		base.CacheStats();
		slammed = GetIntStatValue(slammedLabel) as StatIntValueTransient;
		weakened = GetIntStatValue(weakenedLabel) as StatIntValueTransient;
		blocked = GetIntStatValue(blockedLabel) as StatIntValueTransient;
		blocking = GetIntStatValue(blockingLabel) as StatIntValueTransient;
		colliding = GetIntStatValue(collidingLabel) as StatIntValueTransient;
		unhittable = GetIntStatValue(unhittableLabel) as StatIntValueTransient;
		knockbackResist = GetFloatStatValue(knockbackResistLabel);
		knockbackDampening = GetFloatStatValue(knockbackDampeningLabel);
		timeMod = GetFloatStatValue(timeModLabel) as StatFloatValueTransient;
		timeSlowPool = GetIntStatValue(timeSlowPoolLabel) as StatIntValueTransient;
		pickupRadiusBonus = GetFloatStatValue(pickupRadiusBonusLabel);
		enemyVisionModifier = GetFloatStatValue(enemyVisionModifierLabel);
		// protectionPhysicalLabel is not declared in this class.
		protectionPhysical = GetIntStatValue(protectionPhysicalLabel);
		rotationSpeed = GetFloatStatValue(rotationSpeedLabel);
		chargeTimeMinMod = GetFloatStatValue(chargeTimeMinModLabel);
		chargeTimeMinFlat = GetFloatStatValue(chargeTimeMinFlatLabel);
		chargeTimeMaxMod = GetFloatStatValue(chargeTimeMaxModLabel);
		chargeTimeMaxFlat = GetFloatStatValue(chargeTimeMaxFlatLabel);
	}

	public override void ResetRuntime()
	{
		base.ResetRuntime();
		// The base reset still runs; only this class's fields are skipped when stats are not
		// ready.
		if (!IsReady())
		{
			return;
		}
		slammed.Init(0);
		weakened.Init(0);
		blocked.Init(0);
		blocking.Init(0);
		colliding.Init(0);
		unhittable.Init(0);
		timeMod.Init(0.0f);
		// Reads the pool's bound through the StatIntValueWithMax view of the same object, e.g. a
		// max of 100 sets the pool to 100.
		timeSlowPool.SetIntValue((timeSlowPool as StatIntValueWithMax).MaxValue.IntValue);
	}

	/// <summary>
	/// Update time scaled by the character's own time modifier, e.g. timeMod -0.5 runs at half
	/// speed.
	/// </summary>
	public override float GetUpdateTime()
	{
		// timeMod 0.25 gives 1.25 times deltaTime; timeMod -1.5 gives 1 - 1.5 = -0.5, clamped to
		// 0, so the character's update time stops.
		return Time.deltaTime * Mathf.Max(0.0f, 1.0f + timeMod.FloatValue);
	}

	public float GetMovementUpdateTime()
	{
		return GetUpdateTime();
	}

	/// <summary>
	/// An unhittable character takes nothing. Otherwise the owning entity may change the damage
	/// (blocking, resistances) before it comes off health.
	/// </summary>
	public int AttackCharacterJaltaria(StatCharacter attacker, StatWeapon.DamageTypes damageType, StatWeaponJaltaria.DamageElements damageElement, StatWeaponJaltaria.DamageClasses damageClass, int damage, bool fromWeapon)
	{
		// Checked before the entity hook, so an unhittable character skips HandleSelfAttacked
		// entirely.
		if (unhittable.IntValue > 0)
		{
			return 0;
		}
		if (EntityOwner != null)
		{
			// The entity's result replaces the damage, so it can lower, cancel or raise it.
			damage = EntityOwner.HandleSelfAttacked(damageType, damageElement, damageClass, damage, attacker);
		}
		// Zero or negative damage after the hook never reaches the base class.
		if (damage <= 0)
		{
			return 0;
		}
		// Calls StatCharacter's version directly; calling the override here would loop back into
		// this method.
		return base.AttackCharacter(attacker, damageType, damage);
	}

	public override int AttackCharacter(StatCharacter attacker, StatWeapon.DamageTypes damageType, int damage)
	{
		// Plain attacks carry no element or class and are not from a weapon.
		return AttackCharacterJaltaria(attacker, damageType, StatWeaponJaltaria.DamageElements.NONE, StatWeaponJaltaria.DamageClasses.NONE, damage, false);
	}

	public override int AttackCharacter(StatCharacter attacker, WeaponBase weapon, int damage)
	{
		int dealt = AttackCharacterJaltaria(attacker, StatWeapon.DamageTypes.NONE, StatWeaponJaltaria.DamageElements.NONE, StatWeaponJaltaria.DamageClasses.NONE, damage, true);
		// The weapon notice gets the amount actually dealt, which is 0 when unhittable or fully
		// blocked.
		NotifyDamagedByWeapon(attacker, weapon, dealt);
		return dealt;
	}

	/// <summary>
	/// Adds power. Temporary power from bufs is bound by max power like any other.
	/// </summary>
	public void PowerCharacter(int amount, bool temporary)
	{
		// The amount is added as given, so a negative amount lowers power.
		power.SetIntValue(power.IntValue + amount);
	}

	/// <summary>
	/// Hides the base static method; base entry lists are added first, then this class's, so the
	/// list follows the class chain from base to derived.
	/// </summary>
	public static new void GetStatListByClassAsList(List<StatInfo[]> ListOfEntryLists)
	{
		StatCharacter.GetStatListByClassAsList(ListOfEntryLists);
		ListOfEntryLists.Add(statCharacterJaltariaEntries);
	}
}
