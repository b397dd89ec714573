using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Weapon stats of this game: elements and damage classes, critical hits, time-slow cost and
/// the hit limit per firing.
/// </summary>
public class StatWeaponJaltaria : StatWeapon
{
	public enum DamageElements
	{
		NONE = 0,
		FIRE,
		ICE,
		ELECTRICAL,
		WIND,
		EARTH,
		POISON,
		LIGHT,
		DARK,
	}

	public enum DamageClasses
	{
		NONE = 0,
		CRUSHING,
		SLASHING,
		PIERCING,
	}

	public static readonly StatInfo bonusCriticalHitsLabel = new StatInfo("bonusCriticalHits", TypeCode.Int32);
	public static readonly StatInfo timeSlowPoolCostLabel = new StatInfo("timeSlowPoolCost", TypeCode.Int32);
	public static readonly StatInfo maxHitsPerFireLabel = new StatInfo("maxHitsPerFire", TypeCode.Int32, false, 1.0f);

	protected static readonly StatInfo[] statWeaponJaltariaEntries = {
		bonusCriticalHitsLabel, timeSlowPoolCostLabel, maxHitsPerFireLabel,
	};

	/// <summary>
	/// Animator controller the wielder switches to while this weapon is equipped.
	/// </summary>
	public string animControllerName = string.Empty;

	[NonSerialized] public StatIntValue timeSlowPoolCost;
	[NonSerialized] public StatIntValue maxHitsPerFire;

	public override void InitStats()
	{
		base.InitStats();
		AddStatEntries(statWeaponJaltariaEntries);
	}

	public override void CacheStats()
	{
		base.CacheStats();
		timeSlowPoolCost = GetIntStatValue(timeSlowPoolCostLabel);
		maxHitsPerFire = GetIntStatValue(maxHitsPerFireLabel);
	}

	public override void ReadNonStatFieldsFromJSON(JSONObject json)
	{
		base.ReadNonStatFieldsFromJSON(json);
		for (int i = 0; i < json.list.Count; i++)
		{
			if (json.keys[i] == "animControllerName")
			{
				animControllerName = json.list[i].str;
			}
		}
	}
}
