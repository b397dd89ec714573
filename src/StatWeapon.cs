using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stat component of a weapon. WeaponBase reads its values through the static labels below;
/// the fields hold what is not a levelled stat (fire type, ammo, targeting).
/// </summary>
public class StatWeapon : StatBase
{
	public enum DamageTypes
	{
		NONE = 0,
	}

	public enum WeaponFireTypes
	{
		NONE = 0,
		MELEE,
		CONE,
		INSTANT_HIT,
		ARCING,
		CUSTOM,
	}

	public static readonly StatInfo damageLabel = new StatInfo("damage", TypeCode.Int32);
	public static readonly StatInfo ammoCostLabel = new StatInfo("ammoCost", TypeCode.Int32);
	public static readonly StatInfo powerCostLabel = new StatInfo("powerCost", TypeCode.Int32);
	public static readonly StatInfo accuracyBaseLabel = new StatInfo("accuracyBase", TypeCode.Single, false, 1.0f);
	public static readonly StatInfo accuracyPerShotLabel = new StatInfo("accuracyPerShot", TypeCode.Single);
	public static readonly StatInfo accuracyCorrectionRateLabel = new StatInfo("accuracyCorrectionRate", TypeCode.Single);
	public static readonly StatInfo rangeLabel = new StatInfo("range", TypeCode.Single);
	public static readonly StatInfo effectiveRangeLabel = new StatInfo("effectiveRange", TypeCode.Single);
	public static readonly StatInfo reloadTimeLabel = new StatInfo("reloadTime", TypeCode.Single);
	public static readonly StatInfo chargeTimeLabel = new StatInfo("chargeTime", TypeCode.Single);
	public static readonly StatInfo cooldownLabel = new StatInfo("cooldown", TypeCode.Single);
	public static readonly StatInfo fireIntervalLabel = new StatInfo("fireInterval", TypeCode.Single);
	public static readonly StatInfo fireDelayLabel = new StatInfo("fireDelay", TypeCode.Single);
	public static readonly StatInfo effectiveRadiusLabel = new StatInfo("effectiveRadius", TypeCode.Single);
	public static readonly StatInfo coneAngleDegreesLabel = new StatInfo("coneAngleDegrees", TypeCode.Single);
	public static readonly StatInfo exitTimeLabel = new StatInfo("exitTime", TypeCode.Single);
	public static readonly StatInfo projectileSpeedLabel = new StatInfo("projectileSpeed", TypeCode.Single);

	protected static readonly StatInfo[] statWeaponEntries = {
		damageLabel, ammoCostLabel, powerCostLabel, accuracyBaseLabel, accuracyPerShotLabel, accuracyCorrectionRateLabel,
		rangeLabel, effectiveRangeLabel, reloadTimeLabel, chargeTimeLabel, cooldownLabel, fireIntervalLabel,
		fireDelayLabel, effectiveRadiusLabel, coneAngleDegreesLabel, exitTimeLabel, projectileSpeedLabel,
	};

	public WeaponFireTypes fireType = WeaponFireTypes.NONE;
	/// <summary>
	/// Shots per reload; WeaponBase refills its current count from this.
	/// </summary>
	public int ammoCount = 0;
	public bool canAutoFire = false;
	public TargetType targetType = TargetType.DEFAULT;

	public override void InitStats()
	{
		base.InitStats();
		AddStatEntries(statWeaponEntries);
	}

	protected override void ConvertForward()
	{
		// No old storage arrays to convert for this class.
	}

	/// <summary>
	/// Reads "fireType", "ammoCount", "canAutoFire" and "targetType"; other keys are left to the
	/// caller. Enum names that are not known keep the current value.
	/// </summary>
	public override void ReadNonStatFieldsFromJSON(JSONObject json)
	{
		for (int i = 0; i < json.list.Count; i++)
		{
			string key = json.keys[i];
			JSONObject val = json.list[i];
			if (key == "fireType")
			{
				fireType = ConvertStringToEnumType<WeaponFireTypes>(val.str, fireType);
			}
			else if (key == "ammoCount")
			{
				ammoCount = (int)val.n;
			}
			else if (key == "canAutoFire")
			{
				canAutoFire = val.b;
			}
			else if (key == "targetType")
			{
				targetType = ConvertStringToEnumType<TargetType>(val.str, targetType);
			}
		}
	}
}
