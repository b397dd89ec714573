using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stat component of a character: health, power, bonuses and the team it fights for. The
/// health and power values are bound to their max stats.
/// </summary>
public class StatCharacter : StatBase
{
	public delegate void OnCharacterDamagedByWeaponHandler(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount);
	public delegate void OnStatCharacterDiedHandler(StatCharacter stats);

	public static readonly StatInfo maxHealthLabel = new StatInfo("maxHealth", TypeCode.Int32);
	public static readonly StatInfo healthLabel = new StatInfoWithMax("health", TypeCode.Int32, maxHealthLabel);
	public static readonly StatInfo maxPowerLabel = new StatInfo("maxPower", TypeCode.Int32);
	public static readonly StatInfo powerLabel = new StatInfoWithMax("power", TypeCode.Int32, maxPowerLabel);
	public static readonly StatInfo protectionPhysicalLabel = new StatInfo("protectionPhysical", TypeCode.Int32);
	public static readonly StatInfo gravityScaleLabel = new StatInfo("gravityScale", TypeCode.Single, false, 1.0f);
	public static readonly StatInfo damageBonusLabel = new StatInfo("damageBonus", TypeCode.Single);
	public static readonly StatInfo damageBonusFlatLabel = new StatInfo("damageBonusFlat", TypeCode.Int32);
	public static readonly StatInfo healingBonusLabel = new StatInfo("healingBonus", TypeCode.Single);
	public static readonly StatInfo healingBonusFlatLabel = new StatInfo("healingBonusFlat", TypeCode.Int32);
	public static readonly StatInfo castingCostReductionLabel = new StatInfo("castingCostReduction", TypeCode.Single);
	public static readonly StatInfo castingCostReductionFlatLabel = new StatInfo("castingCostReductionFlat", TypeCode.Int32);
	public static readonly StatInfo stunCounterLabel = new StatInfo("stunCounter", TypeCode.Int32, true);

	// Max stats come before the stats bound to them, because a bound stat looks its max up when
	// it is created.
	protected static readonly StatInfo[] statCharacterEntries = {
		maxHealthLabel, healthLabel, maxPowerLabel, powerLabel, protectionPhysicalLabel, gravityScaleLabel,
		damageBonusLabel, damageBonusFlatLabel, healingBonusLabel, healingBonusFlatLabel,
		castingCostReductionLabel, castingCostReductionFlatLabel, stunCounterLabel,
	};

	public event OnCharacterDamagedByWeaponHandler OnCharacterDamagedByWeapon;
	public static event OnStatCharacterDiedHandler OnStatCharacterDied;

	/// <summary>
	/// Stats of every living character, by team id. WeaponBase picks its targets from these.
	/// </summary>
	protected static Dictionary<int, List<StatBase>> teamLists = new Dictionary<int, List<StatBase>>();

	[HideInInspector] public int TeamId;

	[NonSerialized] public StatIntValueTransient health;
	[NonSerialized] public StatIntValue maxHealth;
	[NonSerialized] public StatIntValueTransient power;
	[NonSerialized] public StatIntValue maxPower;
	[NonSerialized] public StatFloatValue damageBonus;
	[NonSerialized] public StatIntValue damageBonusFlat;
	[NonSerialized] public StatFloatValue healingBonus;
	[NonSerialized] public StatIntValue healingBonusFlat;
	[NonSerialized] public StatFloatValue castingCostReduction;
	[NonSerialized] public StatIntValue castingCostReductionFlat;
	[NonSerialized] public StatIntValueTransient stunCounter;

	protected override void Awake()
	{
		base.Awake();
		// The team follows the entity this stat belongs to.
		EntityControllerBase entity = GetComponent<EntityControllerBase>();
		if (entity != null)
		{
			TeamId = (int)entity.team;
		}
		List<StatBase> team;
		if (!teamLists.TryGetValue(TeamId, out team))
		{
			team = new List<StatBase>();
			teamLists[TeamId] = team;
		}
		if (!team.Contains(this))
		{
			team.Add(this);
		}
	}

	protected virtual void OnDestroy()
	{
		List<StatBase> team;
		if (teamLists.TryGetValue(TeamId, out team))
		{
			team.Remove(this);
		}
	}

	public override void InitStats()
	{
		base.InitStats();
		AddStatEntries(statCharacterEntries);
	}

	public override void CacheStats()
	{
		base.CacheStats();
		health = GetIntStatValue(healthLabel) as StatIntValueTransient;
		maxHealth = GetIntStatValue(maxHealthLabel);
		power = GetIntStatValue(powerLabel) as StatIntValueTransient;
		maxPower = GetIntStatValue(maxPowerLabel);
		damageBonus = GetFloatStatValue(damageBonusLabel);
		damageBonusFlat = GetIntStatValue(damageBonusFlatLabel);
		healingBonus = GetFloatStatValue(healingBonusLabel);
		healingBonusFlat = GetIntStatValue(healingBonusFlatLabel);
		castingCostReduction = GetFloatStatValue(castingCostReductionLabel);
		castingCostReductionFlat = GetIntStatValue(castingCostReductionFlatLabel);
		stunCounter = GetIntStatValue(stunCounterLabel) as StatIntValueTransient;
	}

	/// <summary>
	/// Back to the start of a life: full health and power, no stun.
	/// </summary>
	public virtual void ResetRuntime()
	{
		if (!IsReady())
		{
			return;
		}
		health.SetIntValue(maxHealth.IntValue);
		power.SetIntValue(maxPower.IntValue);
		stunCounter.Init(0);
	}

	/// <summary>
	/// Time step for this character's updates.
	/// </summary>
	public virtual float GetUpdateTime()
	{
		return Time.deltaTime;
	}

	/// <summary>
	/// Takes the damage off health and returns what was dealt. A character already at zero health
	/// takes nothing; the blow that empties health reports the death.
	/// </summary>
	public virtual int AttackCharacter(StatCharacter attacker, StatWeapon.DamageTypes damageType, int damage)
	{
		if (health.IntValue <= 0)
		{
			return 0;
		}
		health.SetIntValue(health.IntValue - damage);
		if (health.IntValue <= 0 && OnStatCharacterDied != null)
		{
			OnStatCharacterDied(this);
		}
		return damage;
	}

	/// <summary>
	/// A weapon hit: the damage is dealt and the hit is reported to OnCharacterDamagedByWeapon.
	/// </summary>
	public virtual int AttackCharacter(StatCharacter attacker, WeaponBase weapon, int damage)
	{
		int dealt = AttackCharacter(attacker, StatWeapon.DamageTypes.NONE, damage);
		NotifyDamagedByWeapon(attacker, weapon, dealt);
		return dealt;
	}

	protected void NotifyDamagedByWeapon(StatCharacter attacker, WeaponBase weapon, int dealt)
	{
		if (OnCharacterDamagedByWeapon != null)
		{
			OnCharacterDamagedByWeapon(attacker, weapon, this, dealt);
		}
	}

	/// <summary>
	/// Heals up to max health; a dead character is not healed.
	/// </summary>
	public virtual void HealCharacter(int amount)
	{
		if (health.IntValue > 0)
		{
			health.SetIntValue(health.IntValue + amount);
		}
	}

	public static List<StatBase> GetTeamList(int teamId)
	{
		List<StatBase> team;
		teamLists.TryGetValue(teamId, out team);
		return team;
	}

	/// <summary>
	/// Every character that is not on the given team.
	/// </summary>
	public static List<StatBase> GetNotInTeamList(int teamId)
	{
		List<StatBase> others = new List<StatBase>();
		foreach (KeyValuePair<int, List<StatBase>> kvp in teamLists)
		{
			if (kvp.Key != teamId)
			{
				others.AddRange(kvp.Value);
			}
		}
		return others;
	}

	public static new void GetStatListByClassAsList(List<StatInfo[]> ListOfEntryLists)
	{
		ListOfEntryLists.Add(statCharacterEntries);
	}

	protected override void ConvertForward()
	{
		// No old storage arrays to convert for this class.
	}

	public override void ReadNonStatFieldsFromJSON(JSONObject json)
	{
		// A character has no fields outside "stats" and "level".
	}
}
