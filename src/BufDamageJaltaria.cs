/*
 * Deals a buff's damage to a character and adds an element, a damage class and a rule for turning
 * the buff's amount into hit points. DoApply first converts percent-of-weapon amounts and
 * multiplies by the state's damageBonus. It then kills a non-boss NPC outright, or forwards the
 * hit to the player's jet-pack sword, or converts the remaining percentage types, adds the flat
 * bonus and attacks the target. Settings round-trip through JSON, with enums and bools stored as
 * strings.
 */
using UnityEngine;

// This class forks from BufDamage because of customInt/basestate type problems
public class BufDamageJaltaria : BufDamage
{
	/// <summary>
	/// For every value but Flat, the buff's amount is read as a percentage, clamped to 0–100, of
	/// the named quantity.
	/// </summary>
	public enum DamageCalculationType
	{
		Flat,
		PercentMaxHealth,
		PercentCurrentHealth,
		PercentJetPackWeaponDamage,
		PercentJetPackSuperDamage,
		PercentWeaponDamage
	}
	
	public StatWeaponJaltaria.DamageElements damageElement = StatWeaponJaltaria.DamageElements.NONE;
	public StatWeaponJaltaria.DamageClasses damageClass = StatWeaponJaltaria.DamageClasses.NONE;
	public DamageCalculationType damageCalculation = DamageCalculationType.Flat;

	/// <summary>
	/// When set, a hit on a non-boss NPC kills it instead of dealing damage.
	/// </summary>
	public bool instantKillBots = false;

	public bool notifiesLikeWeapon = false;

	public bool attackThroughPlayerWeapon = false;

	public delegate void OnBufDamaged(StatCharacter bufOwner, BufDamageJaltaria buf, StatCharacter characterHit, int amount, Component damageSource);
	/// <summary>
	/// Raised only after a direct attack when notifiesLikeWeapon is set. Instant kills and
	/// forwarded sword hits return before reaching it.
	/// </summary>
	public static event OnBufDamaged OnBufDamagedCharacter;

	#region JSON
	public override JSONObject ToJSON()
	{
		JSONObject bufJSON = base.ToJSON();
		
		bufJSON.AddField("damageElement", damageElement.ToString());
		bufJSON.AddField("damageClass", damageClass.ToString());
		bufJSON.AddField("damageCalculation", damageCalculation.ToString());
		bufJSON.AddField("instantKillBots", instantKillBots.ToString());
		bufJSON.AddField("notifiesLikeWeapon", notifiesLikeWeapon.ToString());
		bufJSON.AddField("attackThroughPlayerWeapon", attackThroughPlayerWeapon.ToString());
		
		return bufJSON;
	}
	
	public override void FromJSON(JSONObject bufJSON, bool fetchingStats = false)
	{
		base.FromJSON(bufJSON, fetchingStats);
		
		for (int i = 0; i < bufJSON.list.Count; ++i)
		{
			string key = bufJSON.keys[i];
			JSONObject temp = bufJSON.list[i];
			
			if ("damageElement" == key)
			{
				damageElement = StatBase.ConvertStringToEnumType(temp.str, StatWeaponJaltaria.DamageElements.NONE);
			}
			else if ("damageClass" == key)
			{
				damageClass = StatBase.ConvertStringToEnumType(temp.str, StatWeaponJaltaria.DamageClasses.NONE);
			}
			else if ("damageCalculation" == key)
			{
				damageCalculation = StatBase.ConvertStringToEnumType(temp.str, DamageCalculationType.Flat);
			}
			else if ("instantKillBots" == key)
			{
				// If the string does not parse, TryParse sets the field to false.
				bool.TryParse(temp.str, out instantKillBots);
			}
			else if ("notifiesLikeWeapon" == key)
			{
				bool.TryParse(temp.str, out notifiesLikeWeapon);
			}
			else if ("attackThroughPlayerWeapon" == key)
			{
				bool.TryParse(temp.str, out attackThroughPlayerWeapon);
			}
		}
	}
	#endregion

	// to be overriden: the actually applying of the buff
	public override void DoApply(BufCustomInt.BufCustomIntState baseState, int change)
	{
		BufDamageState state = baseState as BufDamageState;
		if (owner != null && state != null)
		{
			// calculate the damage if there is a weapon defined
			if (damageCalculation == DamageCalculationType.PercentWeaponDamage && state.statWeapon != null)
			{
				float changePercent = Mathf.Clamp(change / 100.0f, 0.0f, 1.0f);
				// Example: an amount of 50 against a weapon with damage 30 gives 0.5 × 30 = 15;
				// adding 0.5 before the int cast rounds positive values to the nearest integer.
				change = (int)(0.5f + changePercent * state.statWeapon.GetIntStatValue(StatWeapon.damageLabel).IntValue);
			}

			// apply the weapon or shot's damage bonus
			change = (int)(0.5 + (change * (1.0 + state.damageBonus)));

			NPCController enemyController = state.statChar.gameObject.GetComponent<NPCController>();
			if (instantKillBots && enemyController != null && !enemyController.IsBoss)
			{
				enemyController.Kill();
				return;
			}

			if (attackThroughPlayerWeapon)
			{
				// if we are attacking through the player's weapon, just let that take care of things
				float changePercent = Mathf.Clamp(change / 100.0f, 0.0f, 1.0f);

				var player = owner.GetComponent<PlayerController>();

				if (player != null)
				{
					if (damageCalculation == DamageCalculationType.PercentJetPackSuperDamage)
					{
						player.JetPackSword.ForceHitTarget(state.statChar, changePercent * player.JetPackSuper.ChargeDamageMod * player.JetPackSuper.FinalWeaponDamageMultiplier);
					}
					else if (damageCalculation == DamageCalculationType.PercentJetPackWeaponDamage)
					{
						player.JetPackSword.ForceHitTarget(state.statChar, changePercent);
					}
					else
					{
						Debug.LogWarning("PercentJetPackWeaponDamage and PercentJetPackSuperDamage are only supported damage calculations when attackThroughPlayerWeapon is set", gameObject);
						change = 0;
					}
				}
				else
				{
					Debug.LogWarning("attackThroughPlayerWeapon is only supported for the player", gameObject);
					change = 0;
				}
				return;
			}

			// only if we aren't attacking through the player's weapon, apply the damage
			if (damageCalculation != DamageCalculationType.Flat)
			{	
				// PercentWeaponDamage has no branch below, so its amount, already converted above,
				// is kept and only the flat bonus is added.
				float changePercent = Mathf.Clamp(change / 100.0f, 0.0f, 1.0f);

				if (damageCalculation == DamageCalculationType.PercentCurrentHealth)
				{
					change = Mathf.RoundToInt(changePercent * state.statChar.health.IntValue);
				}
				else if (damageCalculation == DamageCalculationType.PercentMaxHealth)
				{
					change = Mathf.RoundToInt(changePercent * state.statChar.maxHealth.IntValue);
				}
				else if (damageCalculation == DamageCalculationType.PercentJetPackWeaponDamage || damageCalculation == DamageCalculationType.PercentJetPackSuperDamage)
				{
					var player = owner.GetComponent<PlayerController>();

					if (player != null)
					{
						if (damageCalculation == DamageCalculationType.PercentJetPackSuperDamage)
						{
							change = Mathf.RoundToInt(changePercent * player.JetPackSuper.ChargeDamageMod * player.JetPackSuper.FinalWeaponDamageMultiplier * player.JetPackSword.damage.IntValue);
						}
						else
						{
							change = Mathf.RoundToInt(changePercent * player.JetPackSword.damage.IntValue);
						}
					}
					else
					{
						Debug.LogWarning("PercentJetPackWeaponDamage and PercentJetPackSuperDamage are only supported for the player", gameObject);
						change = 0;
					}
				}

				change += state.damageBonusFlat;
			} 
			else
			{
				change += state.damageBonusFlat;
			}

			// A zero or negative total skips both the attack and the event.
			if (change <= 0)
			{
				return;
			}
		}
		
		// do the damage to the target
		var jaltariaStatChar = state.statChar as StatCharacterJaltaria;
		// Jaltaria characters also receive the element and class; the attack's return value
		// replaces change and is the amount the event reports.
		if (jaltariaStatChar != null)
		{
			change = jaltariaStatChar.AttackCharacterJaltaria(owner, damageType, damageElement, damageClass, change, false);
		}
		else
		{
			change = state.statChar.AttackCharacter(owner, damageType, change);
		}

		if (notifiesLikeWeapon && OnBufDamagedCharacter != null)
		{
			OnBufDamagedCharacter(owner, this, state.statChar, change, this);
		}
	}
}
