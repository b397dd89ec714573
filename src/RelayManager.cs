/*
 * Loads relay definitions from the static data file and the player's saved relay results, then
 * answers questions about the relay active today. A relay is a named set of days plus an ordered
 * list of level keys, called legs. Definitions load once through LoadRelayData, either at once or
 * after StaticDataManager raises OnDataReady. LoadPlayerState must fill relayLevelStates before
 * the progress queries run, because those queries iterate it without a null check. A leg counts as
 * complete when a current saved state for it has a score above 1, and each later leg unlocks only
 * when the leg before it is complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RelayManager
{
	public class RelayInstance
	{
		public string nameKey = string.Empty;

		public string descKey = string.Empty;

		public DayOfWeek[] daysAvailable;

		public string[] levelKeys;

		/// <summary>
		/// Keys are matched one by one, so unknown keys are ignored and a later duplicate key
		/// overwrites an earlier one. With no "days" entry, daysAvailable stays null, and with no
		/// "keyN" entries, levelKeys stays null.
		/// </summary>
		public RelayInstance(JSONObject json)
		{
			List<string> levelKeyList = new List<string>();
			for (int i = 0; i < json.list.Count; i++)
			{
				string key = json.keys[i];
				JSONObject value = json.list[i];
				if ("nameKey" == key)
				{
					nameKey = JsonUtils.ConvertToString(value);
				}
				else if ("descKey" == key)
				{
					descKey = JsonUtils.ConvertToString(value);
				}
				else if ("days" == key)
				{
					// "days" is a comma-separated list of DayOfWeek numbers with Sunday as 0, so
					// "1,3,5" gives Monday, Wednesday and Friday. A bad entry is logged but its
					// slot is still written with whatever TryParse left in day.
					string daysText = JsonUtils.ConvertToString(value);
					string[] dayNumbers = daysText.Split(new char[1] { ',' });
					daysAvailable = new DayOfWeek[dayNumbers.Length];
					int day = 0;
					for (int j = 0; j < dayNumbers.Length; j++)
					{
						if (!int.TryParse(dayNumbers[j], out day) || day < 0 || day > (int)DayOfWeek.Saturday)
						{
							Debug.LogWarning("Relay mode days available parsing error on: " + daysText);
						}
						daysAvailable[j] = (DayOfWeek)day;
					}
				}
				else if (key.StartsWith("key"))
				{
					int keyNumber = 0;
					// The text after "key" is a 1-based leg position. For "key3" on an empty list,
					// two "missing" placeholders and then a third are added, and slot 2 is set, so
					// the legs are ordered by their number rather than by their order in the JSON.
					if (!int.TryParse(key.Substring(3, key.Length - 3), out keyNumber))
					{
						Debug.LogWarning("Relay mode key num parsing error on: " + key);
					}
					else
					{
						while (levelKeyList.Count < keyNumber)
						{
							levelKeyList.Add("missing");
						}
						levelKeyList[keyNumber - 1] = JsonUtils.ConvertToString(value);
					}
				}
			}
			if (levelKeyList.Count > 0)
			{
				levelKeys = levelKeyList.ToArray();
			}
		}

		public bool ActiveToday()
		{
			// The day boundary is taken 8 hours behind UTC, so Tuesday 05:00 UTC still counts as
			// Monday.
			DateTime dateTime = DateTime.UtcNow - TimeSpan.FromHours(8.0);
			return Array.Exists(daysAvailable, (DayOfWeek element) => element == dateTime.DayOfWeek);
		}
	}

	public class RelayLevelState
	{
		public int characterType;

		public int relayModeID;

		public int score;

		public string levelKey;

		public DateTime lastPlayedTime;

		/// <summary>
		/// Input that is not a JSON object leaves every field at its default, so levelKey stays
		/// null, and LoadPlayerState drops such entries.
		/// </summary>
		public RelayLevelState(JSONObject json)
		{
			if (json.type != JSONObject.Type.OBJECT)
			{
				return;
			}
			for (int i = 0; i < json.list.Count; i++)
			{
				string key = json.keys[i];
				JSONObject value = json.list[i];
				if ("CharacterType" == key)
				{
					characterType = JsonUtils.ConvertToInteger(value);
				}
				else if ("RelayModeID" == key)
				{
					relayModeID = JsonUtils.ConvertToInteger(value);
				}
				else if ("LevelKey" == key)
				{
					levelKey = JsonUtils.ConvertToString(value);
				}
				else if ("Score" == key)
				{
					score = JsonUtils.ConvertToInteger(value);
				}
				else if ("LastPlayedTime" == key)
				{
					// A timestamp with no zone is read as UTC, then normalised to a UTC DateTime.
					lastPlayedTime = DateTime.Parse(value.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
				}
			}
		}

		public bool IsCurrent()
		{
			// A state is current while its last play time and the offset server time fall in the
			// same interval of 86400 (60*60*24) units.
			return !AccountManager.TimeStampIsInNewInterval(AccountManager.Instance.UTCNowWithOffset(), lastPlayedTime, 60f * (60f * 24f));
		}
	}

	private static bool relayDataLoading;

	public static List<RelayInstance> relayList;

	public static List<RelayLevelState> relayLevelStates;

	/// <summary>
	/// Returns the first relay in file order that is active today, so if two relays share a day,
	/// the earlier one wins.
	/// </summary>
	public static RelayInstance GetCurrentRelayMode()
	{
		if (relayList != null)
		{
			foreach (RelayInstance relay in relayList)
			{
				if (relay.ActiveToday())
				{
					return relay;
				}
			}
		}
		return null;
	}

	public static RelayInstance GetRelayByNameKey(string relayNameKey)
	{
		if (relayList != null)
		{
			foreach (RelayInstance relay in relayList)
			{
				if (relay.nameKey == relayNameKey)
				{
					return relay;
				}
			}
		}
		return null;
	}

	public static RelayInstance GetRelayForLevelKey(string levelKey)
	{
		if (relayList != null)
		{
			foreach (RelayInstance relay in relayList)
			{
				foreach (string legKey in relay.levelKeys)
				{
					if (legKey == levelKey)
					{
						return relay;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The loading flag drops repeat calls until LoadRelayDbFromString finishes.
	/// </summary>
	public static void LoadRelayData()
	{
		if (!relayDataLoading)
		{
			relayDataLoading = true;
			string fileData = StaticDataManager.LoadDataFile("relayDb.json");
			if (fileData == null)
			{
				// Removing the handler before adding it keeps the callback registered at most once
				// across repeat waits.
				StaticDataManager.OnDataReady -= LoadRelayDbCallback;
				StaticDataManager.OnDataReady += LoadRelayDbCallback;
			}
			else
			{
				LoadRelayDbFromString(fileData);
			}
		}
	}

	public static void LoadRelayDbCallback()
	{
		StaticDataManager.OnDataReady -= LoadRelayDbCallback;
		LoadRelayDbFromString(StaticDataManager.LoadDataFile("relayDb.json"));
	}

	public static void LoadRelayDbFromString(string fileData)
	{
		JSONObject json = new JSONObject(fileData, false);
		// The list is replaced before parsing, so a file without a "RelayData" array leaves an
		// empty list, not null, and the loaded flag is still set.
		relayList = new List<RelayInstance>();
		json = json.GetField("RelayData");
		if (json != null && json.type == JSONObject.Type.ARRAY)
		{
			foreach (JSONObject item in json.list)
			{
				relayList.Add(new RelayInstance(item));
			}
		}
		StaticDataManager.SetDataLoadedFlag("relayDb", true);
		relayDataLoading = false;
	}

	public static bool HasAnyProgress
	{
		get
		{
			// LoadPlayerState already keeps only current states, but this check runs again because
			// a state can stop being current after it is loaded.
			if (relayLevelStates != null && relayLevelStates.Count > 0)
			{
				foreach (RelayLevelState relayLevelState in relayLevelStates)
				{
					if (relayLevelState.IsCurrent())
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Each call rebuilds the list from scratch. Any saved entry without a level key, or from an
	/// earlier interval, is discarded.
	/// </summary>
	public static void LoadPlayerState(JSONObject json)
	{
		if (relayLevelStates == null)
		{
			relayLevelStates = new List<RelayLevelState>();
		}
		else
		{
			relayLevelStates.Clear();
		}
		if (json.type == JSONObject.Type.ARRAY)
		{
			foreach (JSONObject item in json.list)
			{
				RelayLevelState relayLevelState = new RelayLevelState(item);
				if (relayLevelState.levelKey != null && relayLevelState.IsCurrent())
				{
					relayLevelStates.Add(relayLevelState);
				}
			}
		}
	}

	public static bool IsLevelKeyComplete(string levelKey)
	{
		foreach (RelayLevelState relayLevelState in relayLevelStates)
		{
			if (relayLevelState.levelKey == levelKey && relayLevelState.IsCurrent() && relayLevelState.score > 1)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Picks the character from the highest-scoring current state for the level. Ties keep the
	/// first one found, and -1 means no state exists.
	/// </summary>
	public static int GetCharacterForLevel(string levelKey)
	{
		int characterType = -1;
		int bestScore = -1;
		foreach (RelayLevelState relayLevelState in relayLevelStates)
		{
			if (relayLevelState.levelKey == levelKey && relayLevelState.IsCurrent() && relayLevelState.score > bestScore)
			{
				characterType = relayLevelState.characterType;
				bestScore = relayLevelState.score;
			}
		}
		return characterType;
	}

	/// <summary>
	/// Counts complete legs from the first leg onward and stops at the first incomplete one. With
	/// legs A, B, C where only A and B are complete, the result is 2. If all three are complete, it
	/// returns -2, and with no active relay it returns -1.
	/// </summary>
	public static int GetCurrentLevelLegIndex()
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int completedLegs = 0;
			foreach (string levelKey in currentRelayMode.levelKeys)
			{
				if (IsLevelKeyComplete(levelKey))
				{
					completedLegs++;
					continue;
				}
				break;
			}
			if (completedLegs >= currentRelayMode.levelKeys.Length)
			{
				return -2;
			}
			return completedLegs;
		}
		return -1;
	}

	public static int GetIndexForLevelKeyInCurrentRelay(string levelKey)
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int legIndex = 0;
			foreach (string legKey in currentRelayMode.levelKeys)
			{
				if (legKey == levelKey)
				{
					return legIndex;
				}
				legIndex++;
			}
		}
		return -1;
	}

	public static bool GetLevelUnlockedForCurrentRelay(string levelKey, string selectedLevelKey = null)
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			// A complete leg stays unlocked whatever its position.
			if (IsLevelKeyComplete(levelKey))
			{
				return true;
			}
			// The first leg has no earlier leg, so it falls back to the level's normal
			// availability check at maximum difficulty. The reason it is unavailable is shown only
			// for the level the player selected.
			if (currentRelayMode.levelKeys[0] == levelKey)
			{
				LevelDetails levelDetailsByKey = LevelLoader.GetLevelDetailsByKey(currentRelayMode.levelKeys[0], AccountManager.LevelDifficulty.MAX_DIFF);
				if (levelDetailsByKey != null)
				{
					bool played;
					int playerScore;
					int availability = LevelMeta.CheckLevelAvailability(levelDetailsByKey, out playerScore, out played, AccountManager.Instance.Arduousness);
					if (availability == (int)LevelMeta.AvailabilityCode.Available)
					{
						return true;
					}
					if (levelKey == selectedLevelKey)
					{
						LevelMeta.ShowNotAvailableReason(availability, levelDetailsByKey, AccountManager.Instance.Arduousness);
					}
				}
			}
			else
			{
				int indexForLevelKeyInCurrentRelay = GetIndexForLevelKeyInCurrentRelay(levelKey);
				// Only legs at position 1 or later get here; a key missing from the relay gives -1
				// and is rejected.
				if (indexForLevelKeyInCurrentRelay < currentRelayMode.levelKeys.Length && indexForLevelKeyInCurrentRelay >= 0 && indexForLevelKeyInCurrentRelay - 1 >= 0)
				{
					string previousLegKey = currentRelayMode.levelKeys[indexForLevelKeyInCurrentRelay - 1];
					if (IsLevelKeyComplete(previousLegKey))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true only for an unlocked character while a relay is active and no current state
	/// uses that character, so each character runs at most one leg per interval. When a state
	/// already uses it, that state is returned through outRLS.
	/// </summary>
	public static bool GetCharacterAvailableForCurrentRelay(int characterID, out RelayLevelState outRLS)
	{
		CharacterJaltaria character = null;
		if (CharacterManager.Instance.characters.TryGetValue(characterID, out character) && character.IsUnlocked)
		{
			RelayInstance currentRelayMode = GetCurrentRelayMode();
			if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
			{
				foreach (RelayLevelState relayLevelState in relayLevelStates)
				{
					if (relayLevelState.IsCurrent() && relayLevelState.characterType == characterID)
					{
						outRLS = relayLevelState;
						return false;
					}
				}
				outRLS = null;
				return true;
			}
		}
		outRLS = null;
		return false;
	}

	public static bool GetLevelReadyToPlayInCurrentRelay(string levelKey, out string errorMsg, string selectedLevelKey = null)
	{
		errorMsg = string.Empty;
		int currentLevelLegIndex = GetCurrentLevelLegIndex();
		int indexForLevelKeyInCurrentRelay = GetIndexForLevelKeyInCurrentRelay(levelKey);
		// Only the next leg to play passes. With the current leg at 1, level 0 reports "already
		// played" and level 2 reports "locked". The sentinels compare as numbers, so -2 for a
		// finished relay is lower than any leg index and reports "locked".
		if (currentLevelLegIndex != indexForLevelKeyInCurrentRelay)
		{
			if (currentLevelLegIndex > indexForLevelKeyInCurrentRelay)
			{
				errorMsg = LocalizationManager.Instance.GetLocalizedString("relay_error_levelalreadyplayed");
			}
			else
			{
				errorMsg = LocalizationManager.Instance.GetLocalizedString("relay_error_levellocked");
			}
			return false;
		}
		if (!GetLevelUnlockedForCurrentRelay(levelKey, selectedLevelKey))
		{
			errorMsg = LocalizationManager.Instance.GetLocalizedString("relay_error_levellocked");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sums the account's stored scores for complete legs only, skipping scores of 1 or less. It
	/// returns -1 when no relay is active.
	/// </summary>
	public static int GetRelayTotalScoreForCurrentRelay()
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int totalScore = 0;
			foreach (string levelKey in currentRelayMode.levelKeys)
			{
				Level.LevelStatus levelStatus = null;
				if (IsLevelKeyComplete(levelKey))
				{
					levelStatus = AccountManager.Instance.GetLevelStatusForLevel(levelKey);
				}
				if (levelStatus != null && levelStatus.score > 1)
				{
					totalScore += levelStatus.score;
				}
			}
			return totalScore;
		}
		return -1;
	}
}
