/*
 * Builds the list of leaderboards to show and looks up rank rewards from a CSV table.
 * GetLeaderboardsToDisplay yields a campaign board first and a relay board last, with one endless
 * or daily-challenge board between them for each matching event inside its time window.
 * LoadLeaderboardRewardData loads the reward table once, waiting for StaticDataManager.OnDataReady
 * if the file is not yet available. LoadLeaderboardRewardsDbFromString then parses the rows into
 * tiers grouped by leaderboard type. GetLeaderboardRewardsForRank picks a tier, preferring an
 * exact rank range over a percentile band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
	public enum LeaderboardType
	{
		CAMPAIGN,
		ENDLESS,
		DAILY_CHALLENGE,
		RELAY,
		INVALID,
		GLOBAL
	}

	public class LeaderboardRewardRank
	{
		/// <summary>
		/// Unset bounds stay -1; a tier uses either rankMin and rankMax or rankPercent alone,
		/// depending on how its rank text was written.
		/// </summary>
		public int rankMin = -1;

		public int rankMax = -1;

		public int rankPercent = -1;

		/// <summary>
		/// Reward amounts keyed by the first number of each reward pair in the CSV row.
		/// </summary>
		public Dictionary<int, int> rewards;
	}

	public class LeaderboardMeta
	{
		public LeaderboardManager.LeaderboardType type = LeaderboardManager.LeaderboardType.INVALID;

		public string levelKey;

		public EventManager.DisplayEvent evt;

		public int rank;

		public LeaderboardMeta(LeaderboardManager.LeaderboardType _type, string _levelKey, EventManager.DisplayEvent _evt)
		{
			this.type = _type;
			this.levelKey = _levelKey;
			this.evt = _evt;
		}
	}

	/// <summary>
	/// Replaced with a new dictionary on each load, so callers that kept an old list keep the old
	/// data.
	/// </summary>
	protected static Dictionary<LeaderboardManager.LeaderboardType, List<LeaderboardManager.LeaderboardRewardRank>> leaderboardRewardsDict = new Dictionary<LeaderboardManager.LeaderboardType, List<LeaderboardManager.LeaderboardRewardRank>>();

	/// <summary>
	/// Prevents a second load from starting while one is pending; only
	/// LoadLeaderboardRewardsDbFromString clears it, after parsing finishes.
	/// </summary>
	private static bool leaderboardRewardsDataLoading = false;

	public static List<LeaderboardManager.LeaderboardMeta> GetLeaderboardsToDisplay(out List<string> levelKeysForBoards)
	{
		List<LeaderboardManager.LeaderboardMeta> boards = new List<LeaderboardManager.LeaderboardMeta>();
		List<string> eventLevelKeys = new List<string>();
		LeaderboardManager.LeaderboardMeta campaignBoard = new LeaderboardManager.LeaderboardMeta(LeaderboardManager.LeaderboardType.CAMPAIGN, null, null);
		boards.Add(campaignBoard);
		// Both loops request events with EventMode.NONE and filter by type themselves, so endless
		// boards always come before daily-challenge boards. levelKeysForBoards receives their
		// level keys in that same order, without entries for the campaign or relay boards.
		foreach (EventManager.DisplayEvent evt in EventManager.GetDisplayReadyEvents((int)EventManager.EventMode.NONE))
		{
			if (evt.eventType == EventManager.EventMode.ENDLESS && evt.IsInTimeWindow())
			{
				LeaderboardManager.LeaderboardMeta endlessBoard = new LeaderboardManager.LeaderboardMeta(LeaderboardManager.LeaderboardType.ENDLESS, evt.levelKey, evt);
				boards.Add(endlessBoard);
				eventLevelKeys.Add(evt.levelKey);
			}
		}
		foreach (EventManager.DisplayEvent evt in EventManager.GetDisplayReadyEvents((int)EventManager.EventMode.NONE))
		{
			if (evt.eventType == EventManager.EventMode.CAMPAIGN_MAP && evt.IsInTimeWindow())
			{
				LeaderboardManager.LeaderboardMeta dailyChallengeBoard = new LeaderboardManager.LeaderboardMeta(LeaderboardManager.LeaderboardType.DAILY_CHALLENGE, evt.levelKey, evt);
				boards.Add(dailyChallengeBoard);
				eventLevelKeys.Add(evt.levelKey);
			}
		}
		LeaderboardManager.LeaderboardMeta relayBoard = new LeaderboardManager.LeaderboardMeta(LeaderboardManager.LeaderboardType.RELAY, null, null);
		boards.Add(relayBoard);
		levelKeysForBoards = eventLevelKeys;
		return boards;
	}

	public static List<LeaderboardManager.LeaderboardRewardRank> GetLeaderboardRewardsList(LeaderboardManager.LeaderboardType leaderboardType)
	{
		List<LeaderboardManager.LeaderboardRewardRank> rewardsList = null;
		if (LeaderboardManager.leaderboardRewardsDict.TryGetValue(leaderboardType, out rewardsList))
		{
			return rewardsList;
		}
		return null;
	}

	public static LeaderboardManager.LeaderboardRewardRank GetLeaderboardRewardsForRank(LeaderboardManager.LeaderboardType leaderboardType, int rank, int leaderboardEntryCount)
	{
		// Percentile is rank divided by entry count, times 100, floored: rank 15 of 200 gives 7.5,
		// so 7.
		int percentile = Mathf.FloorToInt((float)rank / (float)leaderboardEntryCount * 100f);
		LeaderboardManager.LeaderboardRewardRank leaderboardRewardRank = null;
		List<LeaderboardManager.LeaderboardRewardRank> leaderboardRewardsList = LeaderboardManager.GetLeaderboardRewardsList(leaderboardType);
		if (leaderboardRewardsList != null)
		{
			foreach (LeaderboardManager.LeaderboardRewardRank tier in leaderboardRewardsList)
			{
				// The first range tier containing the rank wins over any percentile tier. A
				// percentile tier is taken only while no range tier is chosen, and it replaces an
				// earlier one only if its percent is smaller and still covers the player. With 50%
				// and 10% tiers and percentile 7, either order ends on 10%.
				if (tier.rankPercent == -1)
				{
					if (leaderboardRewardRank == null || leaderboardRewardRank.rankPercent != -1)
					{
						if (rank >= tier.rankMin && rank <= tier.rankMax)
						{
							leaderboardRewardRank = tier;
						}
					}
				}
				else if (leaderboardRewardRank == null || (leaderboardRewardRank.rankPercent != -1 && tier.rankPercent < leaderboardRewardRank.rankPercent))
				{
					if (percentile <= tier.rankPercent)
					{
						leaderboardRewardRank = tier;
					}
				}
			}
		}
		return leaderboardRewardRank;
	}

	public static void LoadLeaderboardRewardData()
	{
		if (LeaderboardManager.leaderboardRewardsDataLoading)
		{
			return;
		}
		LeaderboardManager.leaderboardRewardsDataLoading = true;
		string fileData = StaticDataManager.LoadDataFile("JALTARIA_LeaderboardRewards_DB.csv");
		if (fileData == null)
		{
			// Removing before adding keeps the callback subscribed at most once, even if this path
			// runs again before the data is ready.
			StaticDataManager.OnDataReady -= LeaderboardManager.LoadLeaderboardRewardCallback;
			StaticDataManager.OnDataReady += LeaderboardManager.LoadLeaderboardRewardCallback;
		}
		else
		{
			LeaderboardManager.LoadLeaderboardRewardsDbFromString(fileData);
		}
	}

	public static void LoadLeaderboardRewardCallback()
	{
		// Unsubscribes itself first, so later OnDataReady raises do not reload the table.
		StaticDataManager.OnDataReady -= LeaderboardManager.LoadLeaderboardRewardCallback;
		LeaderboardManager.LoadLeaderboardRewardsDbFromString(StaticDataManager.LoadDataFile("JALTARIA_LeaderboardRewards_DB.csv"));
	}

	public static void LoadLeaderboardRewardsDbFromString(string fileData)
	{
		LeaderboardManager.leaderboardRewardsDict = new Dictionary<LeaderboardManager.LeaderboardType, List<LeaderboardManager.LeaderboardRewardRank>>();
		LeaderboardRewardReader leaderboardRewardReader = new LeaderboardRewardReader(fileData);
		List<LeaderboardRewardRecord> records = leaderboardRewardReader.Process();
		foreach (LeaderboardRewardRecord record in records)
		{
			LeaderboardManager.LeaderboardRewardRank leaderboardRewardRank = new LeaderboardManager.LeaderboardRewardRank();
			// Rank text takes three forms: "10%" sets rankPercent to 10, "4-10" sets rankMin 4 and
			// rankMax 10, and "3" sets both to 3. A part that fails to parse is logged and left at
			// 0, because TryParse writes 0 on failure.
			int separatorIndex = record.rank.IndexOf('%');
			if (separatorIndex >= 0)
			{
				string s = record.rank.Substring(0, separatorIndex);
				if (!int.TryParse(s, out leaderboardRewardRank.rankPercent))
				{
					Debug.LogError("Failed to parse Leaderboard Reward Rank Percentage to an integer: " + s);
				}
			}
			else
			{
				separatorIndex = record.rank.IndexOf('-');
				if (separatorIndex >= 0)
				{
					string s = record.rank.Substring(0, separatorIndex);
					if (!int.TryParse(s, out leaderboardRewardRank.rankMin))
					{
						Debug.LogError("Failed to parse Leaderboard Reward Min Rank to an integer: " + s);
					}
					s = record.rank.Substring(separatorIndex + 1);
					if (!int.TryParse(s, out leaderboardRewardRank.rankMax))
					{
						Debug.LogError("Failed to parse Leaderboard Reward Max Rank to an integer: " + s);
					}
				}
				else if (!int.TryParse(record.rank, out leaderboardRewardRank.rankMin))
				{
					Debug.LogError("Failed to parse Leaderboard Reward Rank to an integer: " + record.rank);
				}
				else
				{
					leaderboardRewardRank.rankMax = leaderboardRewardRank.rankMin;
				}
			}
			leaderboardRewardRank.rewards = record.rewards;
			// The leaderboard name is matched to the enum ignoring case, so "endless" maps to
			// ENDLESS; an unknown name makes Enum.Parse throw.
			LeaderboardManager.LeaderboardType key = (LeaderboardManager.LeaderboardType)((int)Enum.Parse(typeof(LeaderboardManager.LeaderboardType), record.leaderboard, true));
			if (!LeaderboardManager.leaderboardRewardsDict.ContainsKey(key))
			{
				LeaderboardManager.leaderboardRewardsDict.Add(key, new List<LeaderboardManager.LeaderboardRewardRank>());
			}
			LeaderboardManager.leaderboardRewardsDict[key].Add(leaderboardRewardRank);
		}
		// Marks the data as loaded and clears the loading guard only after every row has been
		// added.
		StaticDataManager.SetDataLoadedFlag("JALTARIALeaderboardRewardsDB", true);
		LeaderboardManager.leaderboardRewardsDataLoading = false;
	}
}
