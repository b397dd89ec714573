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

		public RelayInstance(JSONObject json)
		{
			List<string> list = new List<string>();
			for (int i = 0; i < json.list.Count; i++)
			{
				string text = json.keys[i];
				JSONObject jSONObject = json.list[i];
				if ("nameKey" == text)
				{
					nameKey = JsonUtils.ConvertToString(jSONObject);
				}
				else if ("descKey" == text)
				{
					descKey = JsonUtils.ConvertToString(jSONObject);
				}
				else if ("days" == text)
				{
					// The value is a comma list of DayOfWeek numbers, 0 = Sunday to 6 = Saturday,
					// e.g. "1,3" for Monday and Wednesday.
					string text2 = JsonUtils.ConvertToString(jSONObject);
					string[] array = text2.Split(new char[1] { ',' });
					daysAvailable = new DayOfWeek[array.Length];
					int result = 0;
					for (int j = 0; j < array.Length; j++)
					{
						// A bad entry is only logged and is still stored: 0 (Sunday) when TryParse
						// fails, or the out-of-range number as given.
						if (!int.TryParse(array[j], out result) || result < 0 || result > 6)
						{
							Debug.LogWarning("Relay mode days available parsing error on: " + text2);
						}
						daysAvailable[j] = (DayOfWeek)result;
					}
				}
				else if (text.StartsWith("key"))
				{
					int result2 = 0;
					// Key names are 1-based: "key3" fills levelKeys[2].
					if (!int.TryParse(text.Substring(3, text.Length - 3), out result2))
					{
						Debug.LogWarning("Relay mode key num parsing error on: " + text);
					}
					else
					{
						// Gaps are padded with "missing": key1 and key3 alone give ["a",
						// "missing", "c"].
						while (list.Count < result2)
						{
							list.Add("missing");
						}
						list[result2 - 1] = JsonUtils.ConvertToString(jSONObject);
					}
				}
			}
			// With no "keyN" fields, levelKeys stays null.
			if (list.Count > 0)
			{
				levelKeys = list.ToArray();
			}
		}

		public bool ActiveToday()
		{
			// The day rolls over at 08:00 UTC, not midnight: Tuesday 05:00 UTC counts as Monday.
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
		/// A non-object json leaves every field at its default, so levelKey stays null.
		/// </summary>
		public RelayLevelState(JSONObject json)
		{
			if (json.type != JSONObject.Type.OBJECT)
			{
				return;
			}
			for (int i = 0; i < json.list.Count; i++)
			{
				string text = json.keys[i];
				JSONObject jSONObject = json.list[i];
				if ("CharacterType" == text)
				{
					characterType = JsonUtils.ConvertToInteger(jSONObject);
				}
				else if ("RelayModeID" == text)
				{
					relayModeID = JsonUtils.ConvertToInteger(jSONObject);
				}
				else if ("LevelKey" == text)
				{
					levelKey = JsonUtils.ConvertToString(jSONObject);
				}
				else if ("Score" == text)
				{
					score = JsonUtils.ConvertToInteger(jSONObject);
				}
				else if ("LastPlayedTime" == text)
				{
					// AssumeUniversal reads a zone-less timestamp as UTC; ToUniversalTime turns
					// the local-kind result of Parse back to UTC.
					lastPlayedTime = DateTime.Parse(jSONObject.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
				}
			}
		}

		public bool IsCurrent()
		{
			// The interval is 60 * 60 * 24 = 86,400 seconds, one day.
			return !AccountManager.TimeStampIsInNewInterval(AccountManager.Instance.UTCNowWithOffset(), lastPlayedTime, 60f * (60f * 24f));
		}
	}

	private static bool relayDataLoading;

	public static List<RelayInstance> relayList;

	public static List<RelayLevelState> relayLevelStates;

	/// <summary>
	/// The first relay in file order that is active today wins.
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
				string[] array = relay.levelKeys;
				foreach (string text in array)
				{
					if (text == levelKey)
					{
						return relay;
					}
				}
			}
		}
		return null;
	}

	public static void LoadRelayData()
	{
		// Stays true until LoadRelayDbFromString ends, so repeated calls during a load do nothing.
		if (!relayDataLoading)
		{
			relayDataLoading = true;
			string text = StaticDataManager.LoadDataFile("relayDb.json");
			// A null result means the data file is not available yet, so parsing waits for
			// OnDataReady.
			if (text == null)
			{
				// Removing before adding keeps exactly one subscription when this runs more than
				// once.
				StaticDataManager.OnDataReady -= LoadRelayDbCallback;
				StaticDataManager.OnDataReady += LoadRelayDbCallback;
			}
			else
			{
				LoadRelayDbFromString(text);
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
		JSONObject jSONObject = new JSONObject(fileData, false);
		// The list is replaced before parsing, so a missing or non-array "RelayData" leaves it
		// empty rather than null.
		relayList = new List<RelayInstance>();
		jSONObject = jSONObject.GetField("RelayData");
		if (jSONObject != null && jSONObject.type == JSONObject.Type.ARRAY)
		{
			foreach (JSONObject item in jSONObject.list)
			{
				relayList.Add(new RelayInstance(item));
			}
		}
		// The loaded flag is set and the loading guard cleared even when no relays were read.
		StaticDataManager.SetDataLoadedFlag("relayDb", true);
		relayDataLoading = false;
	}

	public static bool HasAnyProgress
	{
		get
		{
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
		// States with no level key, or that are not current, are dropped, so the list only holds
		// today's progress.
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

	/// <summary>
	/// LoadPlayerState must have run first; a null relayLevelStates throws here. A leg counts as
	/// complete only with a score above 1.
	/// </summary>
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
	/// The current state with the highest score wins; on a tie the first one is kept. Returns -1
	/// when none matches.
	/// </summary>
	public static int GetCharacterForLevel(string levelKey)
	{
		int result = -1;
		int num = -1;
		foreach (RelayLevelState relayLevelState in relayLevelStates)
		{
			if (relayLevelState.levelKey == levelKey && relayLevelState.IsCurrent() && relayLevelState.score > num)
			{
				result = relayLevelState.characterType;
				num = relayLevelState.score;
			}
		}
		return result;
	}

	/// <summary>
	/// Counts leading completed legs. With three legs and the first two complete, this returns 2.
	/// Returns -2 when every leg is complete and -1 when no relay is active today.
	/// </summary>
	public static int GetCurrentLevelLegIndex()
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int num = 0;
			string[] array = currentRelayMode.levelKeys;
			foreach (string levelKey in array)
			{
				if (IsLevelKeyComplete(levelKey))
				{
					num++;
					continue;
				}
				break;
			}
			if (num >= currentRelayMode.levelKeys.Length)
			{
				return -2;
			}
			return num;
		}
		return -1;
	}

	public static int GetIndexForLevelKeyInCurrentRelay(string levelKey)
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int num = 0;
			string[] array = currentRelayMode.levelKeys;
			foreach (string text in array)
			{
				if (text == levelKey)
				{
					return num;
				}
				num++;
			}
		}
		return -1;
	}

	public static bool GetLevelUnlockedForCurrentRelay(string levelKey, string selectedLevelKey = null)
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			if (IsLevelKeyComplete(levelKey))
			{
				return true;
			}
			string[] array;
			// The first leg has no predecessor, so it is gated by the level's own availability
			// check at MAX_DIFF; 0 means available.
			if (currentRelayMode.levelKeys[0] == levelKey)
			{
				LevelDetails levelDetailsByKey = LevelLoader.GetLevelDetailsByKey(currentRelayMode.levelKeys[0], AccountManager.LevelDifficulty.MAX_DIFF);
				if (levelDetailsByKey != null)
				{
					bool isLocked;
					int daysUntilAvailable;
					int num = LevelMeta.CheckLevelAvailability(levelDetailsByKey, out daysUntilAvailable, out isLocked, AccountManager.Instance.Arduousness);
					if (num == 0)
					{
						return true;
					}
					// The not-available reason is shown only for the level the player selected.
					if (levelKey == selectedLevelKey)
					{
						LevelMeta.ShowNotAvailableReason(num, levelDetailsByKey, AccountManager.Instance.Arduousness);
					}
				}
			}
			else
			{
				int indexForLevelKeyInCurrentRelay = GetIndexForLevelKeyInCurrentRelay(levelKey);
				// Any later leg unlocks once the leg before it is complete; index 0 and the
				// not-found value -1 fail this test.
				if (indexForLevelKeyInCurrentRelay < currentRelayMode.levelKeys.Length && indexForLevelKeyInCurrentRelay >= 0 && indexForLevelKeyInCurrentRelay - 1 >= 0)
				{
					array = currentRelayMode.levelKeys;
					string levelKey2 = array[indexForLevelKeyInCurrentRelay - 1];
					if (IsLevelKeyComplete(levelKey2))
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public static bool GetCharacterAvailableForCurrentRelay(int characterID, out RelayLevelState outRLS)
	{
		CharacterJaltaria value = null;
		if (CharacterManager.Instance.characters.TryGetValue(characterID, out value) && value.IsUnlocked)
		{
			RelayInstance currentRelayMode = GetCurrentRelayMode();
			if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
			{
				foreach (RelayLevelState relayLevelState in relayLevelStates)
				{
					// A character already used on a current leg is refused, and the state that
					// used it is returned.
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
		// Only the current leg can be played: an earlier leg gives "already played", a later one
		// "locked".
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

	public static int GetRelayTotalScoreForCurrentRelay()
	{
		RelayInstance currentRelayMode = GetCurrentRelayMode();
		if (currentRelayMode != null && currentRelayMode.levelKeys.Length > 0)
		{
			int num = 0;
			string[] array = currentRelayMode.levelKeys;
			foreach (string text in array)
			{
				Level.LevelStatus levelStatus = null;
				if (IsLevelKeyComplete(text))
				{
					levelStatus = AccountManager.Instance.GetLevelStatusForLevel(text);
				}
				// Sums the account's stored level scores for completed legs, not the scores held
				// in relayLevelStates.
				if (levelStatus != null && levelStatus.score > 1)
				{
					num += levelStatus.score;
				}
			}
			return num;
		}
		return -1;
	}
}
