/*
 * Holds one level's configuration and picks its effective values. An ArduousnessEntry, chosen by
 * the account's Arduousness index, replaces the base bot level, loot tube table, loot tube stats
 * and checkpoint bonus bot level whenever that index is within the selectable list. CompareTo
 * orders levels by difficulty first, then by how close each level number is to the account's
 * current level for that difficulty. GetRestockCost reads a comma-separated price list from a
 * design constant chosen by level type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LevelDetails : System.IComparable<LevelDetails>
{
	public class ArduousnessEntry
	{
		public int overrideBotLevel = -1;

		public string overridePrereqKey;

		public string overrideLootTubeLootTable;

		public int overrideCheckpointBonusBotLevel = -1;

		public Dictionary<int, LootTable.LootResultStats> overrideLootTubeStats = new Dictionary<int, LootTable.LootResultStats>();

		/// <summary>
		/// Missing integer fields read as 0 and missing strings as null, so an entry parsed here
		/// never keeps the -1 defaults.
		/// </summary>
		public static ArduousnessEntry FromJSON(JSONObject inJson)
		{
			ArduousnessEntry arduousnessEntry = new ArduousnessEntry();
			arduousnessEntry.overrideBotLevel = JsonUtils.GetFieldIntFromJSON(inJson, "overrideBotLevel", 0);
			arduousnessEntry.overridePrereqKey = JsonUtils.GetFieldStringFromJSON(inJson, "overridePrereqKey", null);
			arduousnessEntry.overrideLootTubeLootTable = JsonUtils.GetFieldStringFromJSON(inJson, "overrideLootTubeLootTable", null);
			arduousnessEntry.overrideCheckpointBonusBotLevel = JsonUtils.GetFieldIntFromJSON(inJson, "overrideCheckpointBonusBotLevel", 0);
			arduousnessEntry.overrideLootTubeStats = LevelLoader.LoadStats(JsonUtils.GetFieldWithoutCase(inJson, "overrideLootTubeStats"));
			return arduousnessEntry;
		}
	}

	public string key;

	public int levelNum;

	public AccountManager.LevelDifficulty difficulty;

	public AccountManager.LevelType levelType;

	public string prereqKey;

	public string nameKey;

	public string prefabName;

	public bool isDailyMission;

	public bool isEndless;

	public bool timerCountsDown;

	public bool replayable;

	public bool isScored;

	public int musicIndex;

	public int fogIndex;

	public int loadingTipIndex;

	public int startTutorialId;

	public int endTutorialId;

	public float startingTime;

	public int checkpointBonusTimeStart;

	public int checkpointBonusTimeDecay;

	public int checkpointBonusTimeMin;

	public int checkpointBonusBotLevel;

	public int maxCheckpoints;

	public int botCount;

	public Dictionary<string, int> botStats;

	public float starBotKillPercent;

	public float starTimeRequirement;

	public Dictionary<int, LootTable.LootResultStats> lootStats;

	public string lootTubeLootTable;

	public int botLevel;

	public Dictionary<int, LootTable.LootResultStats> lootTubeStats;

	public int staminaCost;

	public TimeSpan playDelay;

	public int restockCount;

	public TimeSpan restockDelay;

	public List<ArduousnessEntry> selectableArduousnessEntries = new List<ArduousnessEntry>();

	public int effectiveBotLevel
	{
		get
		{
			ArduousnessEntry entry = null;
			// An in-range index returns the entry's value even when that value is 0 or null,
			// without falling back to the base field.
			if (TryGetArduousnessEntryByIndex(AccountManager.Instance.Arduousness, out entry))
			{
				return entry.overrideBotLevel;
			}
			return botLevel;
		}
	}

	public string effectiveLootTubeLootTable
	{
		get
		{
			ArduousnessEntry entry = null;
			if (TryGetArduousnessEntryByIndex(AccountManager.Instance.Arduousness, out entry))
			{
				return entry.overrideLootTubeLootTable;
			}
			return lootTubeLootTable;
		}
	}

	public int effectiveCheckpointBonusBotLevel
	{
		get
		{
			ArduousnessEntry entry = null;
			if (TryGetArduousnessEntryByIndex(AccountManager.Instance.Arduousness, out entry))
			{
				return entry.overrideCheckpointBonusBotLevel;
			}
			return checkpointBonusBotLevel;
		}
	}

	public Dictionary<int, LootTable.LootResultStats> effectiveLootTubeStats
	{
		get
		{
			return getLootStatsAtDifficulty(AccountManager.Instance.Arduousness);
		}
	}

	/// <summary>
	/// The difficulty argument is an index into the sorted entry list, not a bot level.
	/// </summary>
	public Dictionary<int, LootTable.LootResultStats> getLootStatsAtDifficulty(int difficulty)
	{
		ArduousnessEntry entry = null;
		if (TryGetArduousnessEntryByIndex(difficulty, out entry))
		{
			return entry.overrideLootTubeStats;
		}
		return lootTubeStats;
	}

	public bool selectableArduousness
	{
		get
		{
			return selectableArduousnessEntries != null && selectableArduousnessEntries.Count > 0;
		}
	}

	public void AddArduousnessEntryAndSort(ArduousnessEntry newEntry)
	{
		selectableArduousnessEntries.Add(newEntry);
		// Entries stay sorted by ascending overrideBotLevel, so an arduousness index ranks by bot
		// level, and adding an entry can shift the index of existing ones.
		selectableArduousnessEntries.Sort((ArduousnessEntry e1, ArduousnessEntry e2) => e1.overrideBotLevel.CompareTo(e2.overrideBotLevel));
	}

	public bool TryGetArduousnessEntryByIndex(int idx, out ArduousnessEntry entry)
	{
		// A negative or out-of-range index returns false with a null entry, which makes every
		// effective property use its base value.
		if (selectableArduousnessEntries != null && idx >= 0 && idx < selectableArduousnessEntries.Count)
		{
			entry = selectableArduousnessEntries[idx];
			return true;
		}
		entry = null;
		return false;
	}

	public string displayName
	{
		get
		{
			// The localization manager is created on first use, so the name can be read before any
			// other setup.
			if (LocalizationManager.Instance == null)
			{
				LocalizationManager.Create();
			}
			return LocalizationManager.Instance.GetLocalizedString(nameKey, nameKey);
		}
	}

	public override string ToString()
	{
		return prefabName + " (" + difficulty.ToString() + ")";
	}

	public int GetRestockCost(int restockBuyCount)
	{
		// The constant is a comma-separated price list, and "50" is used if none is set.
		string defaultValue = "50";
		switch (levelType)
		{
		case AccountManager.LevelType.ENDLESS:
			defaultValue = AccountManager.GetDesignConstantString("EndlessRestockGemsCost", defaultValue);
			break;
		case AccountManager.LevelType.RELAY:
			defaultValue = AccountManager.GetDesignConstantString("RelayRestockGemsCost", defaultValue);
			break;
		case AccountManager.LevelType.EVENT:
			defaultValue = AccountManager.GetDesignConstantString("EventRestockGemsCost", defaultValue);
			break;
		default:
			defaultValue = AccountManager.GetDesignConstantString("CampaignRestockGemsCost", defaultValue);
			break;
		}
		string[] prices = defaultValue.Split(',');
		// The buy count picks a price and is clamped to the last one: with "50,100,200", count 0
		// costs 50 and count 5 costs 200. The count must be non-negative.
		return int.Parse(prices[Mathf.Min(restockBuyCount, prices.Length - 1)]);
	}

	public int CompareTo(LevelDetails other)
	{
		// Harder levels sort first, because a harder other returns a positive result and places
		// this level after it.
		if (other.difficulty != difficulty)
		{
			if (other.difficulty > difficulty)
			{
				return int.MaxValue;
			}
			return int.MinValue;
		}
		if (levelNum == other.levelNum)
		{
			return 0;
		}
		// Within one difficulty, a level nearer the current level number sorts first.
		int currentLevelNum = AccountManager.Instance.CurrentLevelNums[(int)difficulty];
		int otherPriority = GetPriority(other, currentLevelNum);
		int thisPriority = GetPriority(this, currentLevelNum);
		if (otherPriority == thisPriority)
		{
			// On equal distance the higher level number comes first: with current 5, level 6 sorts
			// before level 4.
			if (other.levelNum <= levelNum)
			{
				return -1;
			}
			return 1;
		}
		return otherPriority - thisPriority;
	}

	private static int GetPriority(LevelDetails level, int currentLevel)
	{
		// Priority falls by one per level of distance: level 3 with current level 5 gives 998.
		return 1000 - Mathf.Abs(level.levelNum - currentLevel);
	}
}
