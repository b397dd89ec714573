using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Widget with the four summary stat bars (health, attack, energy, armor) of a character. The
/// character comes from the window var "CharacterStatsChar" or "ConsumeXPCharacter" (JSON), else
/// the selected character.
/// "CharacterStatsOldTier"/"CharacterStatsNewTier" and "PreviousLevelLevelUp" make the bars show
/// the change from the old tier or level.
/// </summary>
public class CharacterStatsWidget : BaseWidget
{
	// Bar scale ceilings, as the character menus use them.
	public const int HEALTH_DIVISOR = 2000;
	public const int ATTACK_DIVISOR = 200;
	public const int ENERGY_DIVISOR = 200;
	public const int ARMOR_DIVISOR = 1000;

	public CharacterStatBar healthStatBar;
	public CharacterStatBar attackStatBar;
	public CharacterStatBar energyStatBar;
	public CharacterStatBar armorStatBar;

	public override void UpdateDisplay(Dictionary<string, string> uiState)
	{
		string charJson = null;
		if (uiState != null)
		{
			if (!uiState.TryGetValue("CharacterStatsChar", out charJson))
			{
				// The level-up window after XP boosters names its character here.
				uiState.TryGetValue("ConsumeXPCharacter", out charJson);
			}
		}

		GameObject tempCharacterGO = null;
		CharacterJaltaria character = null;
		if (!string.IsNullOrEmpty(charJson))
		{
			tempCharacterGO = new GameObject("CharacterStatsChar");
			character = CharacterJaltaria.FromJSON(tempCharacterGO, new JSONObject(charJson));
		}
		else if (CharacterManager.Instance != null)
		{
			character = CharacterManager.Instance.SelectedCharacter;
		}

		if (character != null)
		{
			int newLevel = character.Level;
			int oldLevel = GetIntVar(uiState, "PreviousLevelLevelUp", newLevel);
			int newTier = GetIntVar(uiState, "CharacterStatsNewTier", character.UnlockedTier);
			int oldTier = GetIntVar(uiState, "CharacterStatsOldTier", newTier);

			int[] newStats = GetStatValues(character, newLevel, character.EquippedIds);
			int[] oldStats = (oldLevel == newLevel && oldTier == newTier) ? newStats : GetStatValues(character, oldLevel, oldTier == newTier ? character.EquippedIds : GetTierEquippedIds(character, oldTier));

			UpdateHealthStatBar(oldStats[0], newStats[0], HEALTH_DIVISOR);
			UpdateAttackStatBar(oldStats[1], newStats[1], ATTACK_DIVISOR);
			UpdateEnergyStatBar(oldStats[2], newStats[2], ENERGY_DIVISOR);
			UpdateArmorStatBar(oldStats[3], newStats[3], ARMOR_DIVISOR);
		}

		if (tempCharacterGO != null)
		{
			Destroy(tempCharacterGO);
		}

		base.UpdateDisplay(uiState);
	}

	public virtual void UpdateHealthStatBar(int oldVal, int newVal, int div)
	{
		if (healthStatBar != null)
		{
			healthStatBar.SetValue(oldVal, newVal, div);
		}
	}

	public virtual void UpdateAttackStatBar(int oldVal, int newVal, int div)
	{
		if (attackStatBar != null)
		{
			attackStatBar.SetValue(oldVal, newVal, div);
		}
	}

	public virtual void UpdateEnergyStatBar(int oldVal, int newVal, int div)
	{
		if (energyStatBar != null)
		{
			energyStatBar.SetValue(oldVal, newVal, div);
		}
	}

	public virtual void UpdateArmorStatBar(int oldVal, int newVal, int div)
	{
		if (armorStatBar != null)
		{
			armorStatBar.SetValue(oldVal, newVal, div);
		}
	}

	/// <summary>
	/// Equips copies of the character's equipped items (those whose prefab is loaded; the others
	/// are queued for loading) under a container on the stat components' object, so their bufs
	/// apply to characterStats and weaponStats. The caller reads the stats, then unequips and
	/// destroys the returned items and the container.
	/// </summary>
	public static List<EquipableJaltaria> GetStatDataForCharacter(CharacterJaltaria character, StatCharacterJaltaria characterStats, StatWeaponJaltaria weaponStats, out Transform statsContainer)
	{
		return GetStatDataForEquippedIds(character.EquippedIds, characterStats, weaponStats, out statsContainer);
	}

	protected static List<EquipableJaltaria> GetStatDataForEquippedIds(int[] equippedIds, StatCharacterJaltaria characterStats, StatWeaponJaltaria weaponStats, out Transform statsContainer)
	{
		List<EquipableJaltaria> statProcessors = new List<EquipableJaltaria>();

		GameObject container = new GameObject("StatsContainer");
		container.transform.SetParent(characterStats.transform, false);
		statsContainer = container.transform;

		for (int slot = 0; slot < equippedIds.Length; ++slot)
		{
			LootItem item = LootItem.GetItemById(equippedIds[slot]);
			if (item == null)
			{
				continue;
			}

			if (item.prefabObj == null)
			{
				item.LoadResource();
				continue;
			}

			GameObject spawned = Instantiate(item.prefabObj) as GameObject;
			EquipableJaltaria equipable = spawned.GetComponent<EquipableJaltaria>();
			if (equipable == null)
			{
				DestroyImmediate(spawned);
				continue;
			}

			spawned.transform.SetParent(statsContainer, false);
			equipable.Init(item);
			equipable.Equipped(slot);
			statProcessors.Add(equipable);
		}

		return statProcessors;
	}

	/// <summary>
	/// Health, attack, energy and armor of the character at level with these items, computed the
	/// way the character menus show them.
	/// </summary>
	protected static int[] GetStatValues(CharacterJaltaria character, int level, int[] equippedIds)
	{
		StatCharacterJaltaria characterStats = character.gameObject.AddComponent<StatCharacterJaltaria>();
		StatWeaponJaltaria weaponStats = character.gameObject.AddComponent<StatWeaponJaltaria>();
		characterStats.Init(level - 1);
		weaponStats.Init(level - 1);

		Transform statsContainer;
		List<EquipableJaltaria> statProcessors = GetStatDataForEquippedIds(equippedIds, characterStats, weaponStats, out statsContainer);

		int[] values = new int[4];
		values[0] = characterStats.maxHealth.IntValue;
		values[1] = (int)(weaponStats.GetIntStatValue(StatWeapon.damageLabel).IntValue * (1f + characterStats.damageBonus.FloatValue)) + characterStats.damageBonusFlat.IntValue;
		values[2] = characterStats.GetIntStatValue(StatCharacter.maxPowerLabel).IntValue;
		values[3] = characterStats.protectionPhysical.IntValue;

		// Removed at once, so a second computation on the same object finds none of these.
		foreach (EquipableJaltaria statProcessor in statProcessors)
		{
			statProcessor.Unequipped();
		}
		DestroyImmediate(statsContainer.gameObject);
		DestroyImmediate(characterStats);
		DestroyImmediate(weaponStats);

		return values;
	}

	/// <summary>
	/// The items the character would have at tier: tier-bound (hidden) items are that tier's
	/// defaults, other equipped items stay. This is CharacterJaltaria.UnlockTier's rule.
	/// </summary>
	protected static int[] GetTierEquippedIds(CharacterJaltaria character, int tier)
	{
		int[] tierIds = (int[])character.Meta.GetDefaultEquippedIds(tier).Clone();
		for (int i = 0; i < tierIds.Length && i < character.EquippedIds.Length; ++i)
		{
			StatItemJaltaria invItem = InventoryManager.GetItemById(character.EquippedIds[i]);
			if (invItem != null && invItem.LootItem.type != LootItem.ItemType.ITEM_HIDDEN)
			{
				tierIds[i] = character.EquippedIds[i];
			}
		}
		return tierIds;
	}

	protected static int GetIntVar(Dictionary<string, string> uiState, string key, int defaultValue)
	{
		string str;
		int value;
		if (uiState != null && uiState.TryGetValue(key, out str) && int.TryParse(str, out value))
		{
			return value;
		}
		return defaultValue;
	}
}
