/*
 * Loads daily quest and achievement definitions from two CSV data files into static lists, creates
 * one quest subclass per row based on its type column, and returns the ones active now. Daily
 * quests count as claimed through bits in the account's DailyQuestMask, indexed by quest ID;
 * GetCurrentActiveQuests clears that mask once a new 24-hour interval has begun since the stored
 * login time. Achievements check the account's set of completed achievement keys instead. A claim
 * sends a server request and sets a shared pending flag that blocks further claims. The reply
 * handler then reloads account state from the JSON response and fires the static callbacks in the
 * order start, success or failure, end. Initialization parses a file at once when it is available,
 * and otherwise subscribes to the data-ready event and retries there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class DailyQuests
{
	/// <summary>
	/// Claim callbacks: the start callback fires before the request is sent. On the reply, success
	/// or failure fires, then end fires in either case. Each is checked for null before it is
	/// called.
	/// </summary>
	public static OnDailyQuest OnDailyQuestStartClaim = null;
	public static OnDailyQuest OnDailyQuestSuccess = null;
	public static OnDailyQuest OnDailyQuestEndClaim = null;
	public static OnDailyQuest OnDailyQuestFailure = null;

	/// <summary>
	/// Raised by the base GoToLocation with the quest itself, only when that quest reports a go
	/// location.
	/// </summary>
	public static OnQuestGoButton OnQuestGoButtonPressed = null;

	/// <summary>
	/// Shared by every quest and achievement. It is set when a claim request goes out and cleared
	/// in ReceiveClaimQuestResults. While it is set, ClaimQuest and the base GoToLocation return at
	/// once, so only one claim is outstanding at a time.
	/// </summary>
	public static bool IsWaitingOnServerClaim = false;

	/// <summary>
	/// Read from the fourth CSV column. A name that does not match falls back to UNDEFINED_TYPE,
	/// and DailyQuestReader skips that row. Members after LOCAL_TIME_SPAN take the consecutive
	/// values 2 through 11.
	/// </summary>
	public enum DailyQuestType
	{
		UNDEFINED_TYPE = 0,
		LOCAL_TIME_SPAN = 1,
		COMPLETE_MISSIONS,
		COMPLETE_ENDLESS,
		BEAT_MISSION_X,
		CLAIM_N_CHESTS,
		CHARACTER_AT_LEVEL,
		CHARACTER_AT_TIER,
		VIP,
		COMPLETE_DAILY_CHALLENGE,
		COMPLETE_RELAYS,
		COMPLETE_PVPS,
	};

	/// <summary>
	/// Negative IDs stand for the named currencies in reward strings ("stamina", "money",
	/// "premium"), which keeps them apart from the positive numeric item IDs.
	/// </summary>
	public const int StaminaItemID = -1;
	public const int MoneyItemID = -2;
	public const int PremiumItemID = -3;

	/// <summary>
	/// Each load clears its list before the reader appends to it, so a second load replaces the
	/// entries instead of duplicating them.
	/// </summary>
	private static List<BaseQuest> questList = new List<BaseQuest>();
	private static List<BaseQuest> achievementList = new List<BaseQuest>();

	public static List<BaseQuest> GetCurrentActiveQuests()
	{
		List<BaseQuest> rv = new List<BaseQuest>();

		// The interval is 24 hours (86400 seconds). When the last login falls in an earlier
		// interval, the mask is zeroed so every daily quest is unclaimed again. The login time is
		// then moved to now, so the reset happens once per interval. Without an AccountManager
		// instance the reset is skipped.
		DateTime currentTime = DateTime.UtcNow;

		// if we're in a new day, time-wise
		if( (AccountManager.Instance != null) && AccountManager.TimeStampIsInNewInterval(currentTime, AccountManager.Instance.LastLoginDateTime, 60f * 60f * 24f ) )
		{
			// then reset the flag mask
			AccountManager.Instance.DailyQuestMask = 0;

			// and reset the last-logged-in time.
			AccountManager.Instance.LastLoginDateTime = currentTime;
		}

		foreach (BaseQuest q in questList)
			if (q.IsActiveNow())
				rv.Add(q);

		return rv;
	}

	/// <summary>
	/// When the file cannot be loaded yet (null), LoadDailyQuests is hooked to OnDataReady.
	/// Removing the handler before adding it keeps repeated calls from subscribing twice.
	/// </summary>
	public static void InitializeDailyQuests()
	{
		string fileAsText = StaticDataManager.LoadDataFile("DailyQuests.csv");
		if (fileAsText == null)
		{
			StaticDataManager.OnDataReady -= LoadDailyQuests;
			StaticDataManager.OnDataReady += LoadDailyQuests;			
		}
		else
		{
			LoadDailyQuestsFromString(fileAsText);
		}
	}
	
	/// <summary>
	/// If the file is still null, the handler stays subscribed and tries again on the next event.
	/// Once the file loads, it unhooks from both OnDataReady and OnDataLoaded so the parse runs
	/// only once.
	/// </summary>
	private static void LoadDailyQuests()
	{
		string fileAsText = StaticDataManager.LoadDataFile("DailyQuests.csv");		
		if (fileAsText != null)
		{
			StaticDataManager.OnDataReady -= LoadDailyQuests;
			StaticDataManager.OnDataLoaded -= LoadDailyQuests;
			LoadDailyQuestsFromString(fileAsText);
		}
	}
	
	/// <summary>
	/// Sets the "DailyQuests" loaded flag only after questList has been refilled.
	/// </summary>
	private static void LoadDailyQuestsFromString(string fileData)
	{
		DailyQuestReader qr = new DailyQuestReader(fileData);
		questList.Clear();
		qr.Process(questList);
		
		// and tell whomever cares that we've completed
		StaticDataManager.SetDataLoadedFlag( "DailyQuests", true );
	}

	/// <summary>
	/// Unlike GetCurrentActiveQuests, there is no daily reset here; each achievement's own
	/// IsActiveNow decides whether it is shown.
	/// </summary>
	public static List<BaseQuest> GetCurrentActiveAchievements()
	{
		List<BaseQuest> rv = new List<BaseQuest>();

		foreach (BaseQuest q in achievementList)
			if (q.IsActiveNow())
				rv.Add(q);

		return rv;
	}

	/// <summary>
	/// Same deferred-load pattern as InitializeDailyQuests, using Achievements.csv and
	/// LoadAchievements.
	/// </summary>
	public static void InitializeAchievements()
	{
		string fileAsText = StaticDataManager.LoadDataFile("Achievements.csv");
		if (fileAsText == null)
		{
			StaticDataManager.OnDataReady -= LoadAchievements;
			StaticDataManager.OnDataReady += LoadAchievements;			
		}
		else
		{
			LoadAchievementsFromString(fileAsText);
		}
	}
	
	private static void LoadAchievements()
	{
		string fileAsText = StaticDataManager.LoadDataFile("Achievements.csv");		
		if (fileAsText != null)
		{
			StaticDataManager.OnDataReady -= LoadAchievements;
			StaticDataManager.OnDataLoaded -= LoadAchievements;
			LoadAchievementsFromString(fileAsText);
		}
	}
	
	private static void LoadAchievementsFromString(string fileData)
	{
		DailyQuestReader qr = new DailyQuestReader(fileData);
		achievementList.Clear();
		qr.Process(achievementList);

		// and tell whomever cares that we've completed
		StaticDataManager.SetDataLoadedFlag( "Achievements", true );
	}
	
	/// <summary>
	/// Base for every row type. Columns: 0 header localization key, 1 description key, 2 quest ID,
	/// 3 type name, 4 type-specific parameter string read by subclasses, 5 reward string, 6
	/// optional icon name.
	/// </summary>
	public class BaseQuest
	{
		protected string local_hdr;
		protected string local_des;
		protected string parms;
		protected string iconName;
		
		public BaseQuest()
		{
		}
		
		/// <summary>
		/// Having fewer than seven columns only logs a warning; the icon then stays null. If
		/// parsing columns 2 to 5 fails, the exception is logged, and every field after the failing
		/// one keeps its default (for example questID 0, type UNDEFINED_TYPE).
		/// </summary>
		public BaseQuest(string[] csvEntries, int lineNo)
		{
			if (csvEntries.Length < 7)
				Debug.LogWarning("Quest entry has too few values on line # " + lineNo);
			
			local_hdr = csvEntries[0];
			local_des = csvEntries[1];
			iconName = (csvEntries.Length > 6) ? csvEntries[6] : null;
			
			try
			{
				questID = int.Parse(csvEntries[2]);
				type = StatBase.ConvertStringToEnumType<DailyQuestType>(csvEntries[3], DailyQuestType.UNDEFINED_TYPE);
				parms = csvEntries[4];
				ParseRewardStringArray(csvEntries[5]);
			}
			catch(Exception e)
			{
				Debug.LogWarning("Quest parsing exception on line # " + lineNo  + ", " + e.ToString());
			}
		}
		
		/// <summary>
		/// The reward string holds entries separated by '|', each "id:count" or a bare "id" that
		/// counts as 1. For example, "Money:500|1234" yields (-2, 500) and (1234, 1), because the
		/// name is lowercased before comparison. Entries with three or more ':' parts are ignored.
		/// A non-numeric part throws; the constructor's catch logs it and keeps the rewards added
		/// before it. An empty column throws the same way, since splitting it yields one empty
		/// entry.
		/// </summary>
		public void ParseRewardStringArray(string strArr)
		{
			string[] subStrings = strArr.Split('|');
		
			foreach(string s in subStrings)
			{
				string[] parms = s.Split(':');
				if (parms.Length == 2)
				{
					parms[0] = parms[0].ToLower();
					if ("stamina" == parms[0])
						rewards.Add(new KeyValuePair<int, int>(StaminaItemID, int.Parse(parms[1])));
					else if ("money" == parms[0])
						rewards.Add(new KeyValuePair<int, int>(MoneyItemID, int.Parse(parms[1])));
					else if ("premium" == parms[0])
						rewards.Add(new KeyValuePair<int, int>(PremiumItemID, int.Parse(parms[1])));
					else
						rewards.Add(new KeyValuePair<int, int>(int.Parse(parms[0]), int.Parse(parms[1])));
				}
				else if(parms.Length == 1)
				{
					rewards.Add(new KeyValuePair<int, int>(int.Parse(parms[0]), 1));
				}
			}
		}

		/// <summary>
		/// Adds up the counts of every entry with that ID, so duplicates sum: "money:100|money:50"
		/// gives 150 for MoneyItemID. Returns 0 when the ID is absent.
		/// </summary>
		public int HowManyRewardsOfType(int itemNo)
		{
			int rv = 0;
			foreach (KeyValuePair<int, int> kvp in rewards)
			{
				if (kvp.Key == itemNo)
					rv += kvp.Value;
			}

			return rv;
		}
		
		/// <summary>
		/// Active while the quest's bit is clear; a set bit marks it as claimed in the current
		/// interval. Because the shift is on a long, IDs 0 to 63 get distinct bits, and C# takes a
		/// long shift count modulo 64.
		/// </summary>
		public virtual bool IsActiveNow()
		{
			return (0 == (long)((long)AccountManager.Instance.DailyQuestMask & (1L << questID)));
		}
		
		public virtual string GetFormattedHeaderString()
		{
			return LocalizationManager.Instance.GetLocalizedString(local_hdr, "No Header Defined");
		}
		
		public virtual string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetLocalizedString(local_des, "No Description Defined");
		}
		
		public virtual Sprite GetIcon()
		{
			return LootItem.GetItemIconByName(iconName);
		}

		/// <summary>
		/// Base defaults are never completed, no status text, always-show off and no go location;
		/// subclasses override these.
		/// </summary>
		public virtual bool IsCompleted()
		{
			return false;
		}

		public virtual string GetFormattedStatusString()
		{
			return null;
		}

		public virtual bool ShouldAlwaysShowStatus()
		{
			return false;
		}

		public virtual bool HasGoLocation()
		{
			return false;
		}

		public virtual void GoToLocation()
		{
			if (IsWaitingOnServerClaim)
				return;

			if (HasGoLocation() && OnQuestGoButtonPressed != null)
				OnQuestGoButtonPressed(this);
		}

		/// <summary>
		/// The start callback runs before the flag is set and the request is sent.
		/// ReceiveClaimQuestResults is the completion handler that clears the flag again.
		/// </summary>
		public virtual void ClaimQuest()
		{
			if (IsWaitingOnServerClaim)
				return;

			if (OnDailyQuestStartClaim != null)
				OnDailyQuestStartClaim();

			IsWaitingOnServerClaim = true;

			ClientRequests.Instance.ClaimDailyQuest(ReceiveClaimQuestResults, questID);
		}

		/// <summary>
		/// Static, so one handler serves quest and achievement claims. The flag is cleared before
		/// any callback runs, which lets a callback start another claim. On success the response
		/// text is parsed as JSON into the account before the success callback runs.
		/// </summary>
		public static void ReceiveClaimQuestResults(WWW request, float timer)
		{
			IsWaitingOnServerClaim = false;

			if (!ClientRequests.DidRequestError(request, timer, "ReceiveClaimQuestResults"))
			{
				AccountManager.Instance.FromJSON(new JSONObject(request.text));

				if (OnDailyQuestSuccess != null)
					OnDailyQuestSuccess();
			}
			else
			{
				if (OnDailyQuestFailure != null)
					OnDailyQuestFailure();
			}
			
			if (OnDailyQuestEndClaim != null)
				OnDailyQuestEndClaim();
		}

		/// <summary>
		/// questID picks the bit tested in DailyQuestMask and is the value sent with a daily quest
		/// claim.
		/// </summary>
		public DailyQuestType type = DailyQuestType.UNDEFINED_TYPE;
		protected int questID = 0;

		public List<KeyValuePair<int, int>> rewards = new List<KeyValuePair<int, int>>();
	};

	/// <summary>
	/// The parameter column is "start:end" in whole hours on the device's local clock.
	/// </summary>
	public class LocalTimeSpanQuest : BaseQuest
	{
		/// <summary>
		/// The quest shows this many hours before its start but only counts as completed from the
		/// start hour. For example, with start 12 and end 14 it is visible from 9:00 to 13:59 and
		/// completed from 12:00 to 13:59.
		/// </summary>
		private const int activeTimeBefore = 3;
		private int startingHour = 0;
		private int endingHour = 0;
		
		/// <summary>
		/// Without a colon, a warning is logged and reading index 1 throws, which is caught. Hours
		/// that are not parsed stay 0, and endingHour 0 makes the quest never active because no
		/// hour is below 0. The window cannot wrap past midnight: start 22 with end 2 is never
		/// active.
		/// </summary>
		public LocalTimeSpanQuest(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			string[] timeStringParts = parms.Split(':');
			if (timeStringParts.Length < 2)
				Debug.LogWarning("LocalTimeSpanQuest must have a colon delimited starting and ending time on line # " + lineNo);
				
			try
			{
				startingHour = int.Parse(timeStringParts[0]);
				endingHour = int.Parse(timeStringParts[1]);
			}
			catch(Exception e)
			{
				Debug.LogWarning("LocalTimeSpanQuest parsing exception on line # " + lineNo  + ", " + e.ToString());
			}
		}
		
		public override bool IsActiveNow()
		{			
			if (!base.IsActiveNow())
				return false;

			DateTime now = DateTime.Now;
			return now.Hour >= (startingHour - activeTimeBefore) && now.Hour < endingHour;	
		}
		
		/// <summary>
		/// The amount shown is the stamina reward total, or failing that the total for item 5001.
		/// The arguments are that amount with group separators plus today's start and end times in
		/// the account's short time format.
		/// </summary>
		public override string GetFormattedDescriptionString()
		{
            int numStamina = HowManyRewardsOfType(StaminaItemID);
            if (numStamina <= 0)
                numStamina = HowManyRewardsOfType(5001);

			DateTime startTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, startingHour, 0, 0);
			DateTime endTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, endingHour, 0, 0);
			string shortTime = AccountManager.Instance.shortTimeFormat;

			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "Time span missing text: {0}, {1}-{2}", numStamina.ToString("N0"), startTime.ToString(shortTime), endTime.ToString(shortTime));
		}

		/// <summary>
		/// Completed means unclaimed and inside the real window, without the lead hours that
		/// IsActiveNow allows.
		/// </summary>
		public override bool IsCompleted()
		{
			if (0 != ((long)AccountManager.Instance.DailyQuestMask & (1L << questID)))
				return false;

			DateTime now = DateTime.Now;
			return now.Hour >= startingHour && now.Hour < endingHour;	
		}
	};

	/// <summary>
	/// The parameter column is "count" or "count:elite" (case-insensitive). requiredCount stays 5
	/// if the count cannot be parsed.
	/// </summary>
	public class MissionsCompleteQuest : BaseQuest
	{
		protected bool elites = false;
		protected int requiredCount = 5;

        public MissionsCompleteQuest(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
        {
            string [] numMissions = parms.Split(':');

            try
            {
                requiredCount = int.Parse(numMissions[0]);
                if (numMissions.Length > 1 && "elite" == numMissions[1].ToLower())
                    elites = true;
            }
            catch (Exception e)
            {
                Debug.LogWarning("LocalTimeSpanQuest parsing exception on line # " + lineNo + ", " + e.ToString());
            }
        }
		
		public bool IsElite()
		{
			return elites;
		}
		
		public override bool IsActiveNow()
		{			
			if (!base.IsActiveNow())
				return false;

			return true;
		}
		
		public override string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "Complete {0} missions.", requiredCount.ToString("N0"));
		}
		
		/// <summary>
		/// Completed when unclaimed and today's counted missions reach requiredCount.
		/// </summary>
		public override bool IsCompleted()
		{
			if (0 != ((long)AccountManager.Instance.DailyQuestMask & (1L << questID)))
				return false;

			return GetCompletedMissionCount() >= requiredCount;	
		}

		/// <summary>
		/// Adds dailyCount over every scored level whose details exist and pass
		/// IsLevelValidForQuest. Entries never completed (MinValue) or last completed in an earlier
		/// 24-hour interval are skipped, so an old day's dailyCount is not counted. Level details
		/// are looked up at MAX_DIFF.
		/// </summary>
		protected virtual int GetCompletedMissionCount()
		{
			int count = 0;
			DateTime cTime = DateTime.UtcNow;
			foreach (KeyValuePair<string, Level.LevelStatus> kvp in AccountManager.Instance.LevelScores)
			{
				LevelDetails ld = LevelLoader.GetLevelDetailsByKey(kvp.Key, AccountManager.LevelDifficulty.MAX_DIFF);
				
				if (ld == null)
					continue;

				if (!IsLevelValidForQuest(ld))
					continue;
				
				if (kvp.Value.lastCompletedTime == DateTime.MinValue || AccountManager.TimeStampIsInNewInterval(cTime, kvp.Value.lastCompletedTime, 60f * 60f * 24f))
					continue;

				count += kvp.Value.dailyCount;
			}

			return count;
		}

		/// <summary>
		/// An elite quest rejects NORMAL-difficulty levels; otherwise every level counts.
		/// </summary>
		public virtual bool IsLevelValidForQuest(LevelDetails ld)
		{
			if (elites && ld.difficulty == AccountManager.LevelDifficulty.NORMAL)
				return false;

			return true;
		}

		/// <summary>
		/// Shows "count / required", for example "3 / 5". The count is not capped, so it can go
		/// past the requirement.
		/// </summary>
		public override string GetFormattedStatusString()
		{
			return string.Format("{0} / {1}", GetCompletedMissionCount(), requiredCount);
		}

		public override bool HasGoLocation()
		{
			return true;
		}
	};

	/// <summary>
	/// Counts the same way as its base but, through the override below, only for endless levels.
	/// </summary>
	public class EndlessCompleteQuest : MissionsCompleteQuest
	{
		public EndlessCompleteQuest(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			
		}

		/// <summary>
		/// The level must be endless with a negative maxCheckpoints and match the key of an ENDLESS
		/// display event inside its time window. The elite check from the base still applies after
		/// that. GetCompletedMissionCount has already skipped null details.
		/// </summary>
		public override bool IsLevelValidForQuest(LevelDetails ld)
		{
			if (!ld.isEndless || ld.maxCheckpoints >= 0)
				return false;

			// its valid if its in the endless list.
			if (ld != null && EventManager.displayEventList != null)
			{
				foreach(EventManager.DisplayEvent de in EventManager.displayEventList)
				{
					if (EventManager.EventMode.ENDLESS == de.eventType && de.IsInTimeWindow() && ld.key == de.levelKey)
						return base.IsLevelValidForQuest(ld);
				}
			}

			return false;
		}
	};

	/// <summary>
	/// The parameter column is "chestName:count". A missing count is caught and leaves
	/// requiredCount at 5.
	/// </summary>
	public class ClaimChestsQuest : BaseQuest
	{
		string chestName;
		int requiredCount = 5;

		public ClaimChestsQuest(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			string [] numMissions = parms.Split(':');
			
			try
			{
				chestName = numMissions[0];
				requiredCount = int.Parse(numMissions[1]);
			}
			catch(Exception e)
			{
				Debug.LogWarning("ClaimChestsQuest parsing exception on line # " + lineNo  + ", " + e.ToString());
			}
		}
		
		public override bool IsActiveNow()
		{			
			if (!base.IsActiveNow())
				return false;

			return true;
		}
		
		public override string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "Claim {0} Loot chests.", requiredCount.ToString("N0"));
		}
		
		public override bool IsCompleted()
		{
			if (0 != ((long)AccountManager.Instance.DailyQuestMask & (1L << questID)))
				return false;

			return GetClaimedChestCount() >= requiredCount;	
		}

		/// <summary>
		/// The claimed count is the chest's restock count minus what is still in stock; for
		/// example, 5 restocked with 2 left gives 3. An unknown chest or a missing status gives 0.
		/// </summary>
		protected int GetClaimedChestCount()
		{
			int count = 0;

			LootChestRecord rec = LootChest.GetLootChestByName(chestName);
			if (rec != null)
			{
				LootChestStatus cs;
				DateTime restockTime;
				AccountManager.Instance.GetLootChestInfo(rec, out cs, out restockTime);
				if (cs != null)
					return (rec.restockCount - cs.inStockCount);
			}
			return count;
		}

		public override string GetFormattedStatusString()
		{
			return string.Format("{0} / {1}", GetClaimedChestCount(), requiredCount);
		}
	};

	/// <summary>
	/// Completed while unclaimed and the VIP expiry is still in the future.
	/// </summary>
	public class DailyVIPQuest : BaseQuest
	{
		public DailyVIPQuest(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
		}

		public override string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetLocalizedString(local_des, string.Empty);
		}

		public override bool IsActiveNow()
		{
			return base.IsActiveNow();
		}

		public override bool IsCompleted()
		{
			if (0 != ((long)AccountManager.Instance.DailyQuestMask & (1L << questID)))
				return false;

			return DateTime.UtcNow < AccountManager.Instance.VIPExpirationDate;
		}
		
		/// <summary>
		/// Counts whole UTC days from the epoch, rounded down, and subtracts them. For example, an
		/// expiry early on epoch day 100 and a current time late on day 98 give 2, even though less
		/// than two full days may remain. After expiry the result is negative.
		/// </summary>
		public int SubscriptionDaysRemaining()
		{
			DateTime epoch = AccountManager.GetEpoch();
			TimeSpan expireSpan = AccountManager.Instance.VIPExpirationDate - epoch;
			TimeSpan serverTimeSpan = DateTime.UtcNow - epoch;
			
			long expireDays = (long)expireSpan.TotalSeconds / (24 * 60 * 60);
			long currentDay = (long)serverTimeSpan.TotalSeconds / (24 * 60 * 60);
			
			return (int)(expireDays - currentDay);
		}
		

		public override string GetFormattedStatusString()
		{
			int daysRemaining = SubscriptionDaysRemaining();
			// Clamped so an expired subscription shows 0 instead of a negative number.
			daysRemaining = (daysRemaining < 0) ? 0 : daysRemaining;
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("quest_vip_30day_status", "{0} days remain", daysRemaining);
		}

		/// <summary>
		/// Opens the gem purchase popup directly, without the pending-claim check and go-button
		/// callback of the base GoToLocation.
		/// </summary>
		public override void GoToLocation()
		{
			BuyGemsPanelUI.StartBuyGemsPopup();
		}

		public override bool HasGoLocation()
		{
			return true;
		}

		public override bool ShouldAlwaysShowStatus()
		{
			return true;
		}
	};

	/// <summary>
	/// Counts like MissionsCompleteQuest, limited to levels matching a CAMPAIGN_MAP display event
	/// in its time window, and then the elite check.
	/// </summary>
	public class DailyCompleteDailyChallenge : MissionsCompleteQuest
	{
		public DailyCompleteDailyChallenge(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			
		}

		public override bool IsLevelValidForQuest(LevelDetails ld)
		{
			// its valid if its in the campaign map event list.
			if (ld != null && EventManager.displayEventList != null)
			{
				foreach(EventManager.DisplayEvent de in EventManager.displayEventList)
				{
					if (EventManager.EventMode.CAMPAIGN_MAP == de.eventType && de.IsInTimeWindow() && ld.key == de.levelKey)
						return base.IsLevelValidForQuest(ld);
				}
			}
			
			return false;
		}
	};

    public class CompleteRelays : MissionsCompleteQuest
    {
        public CompleteRelays(string[] csvEntries, int lineNo)
            : base(csvEntries, lineNo)
        {
        }

        /// <summary>
        /// Counts level keys of the current relay that are complete and pass the level filter. This
        /// uses relay completion instead of the per-day timestamps of the base count, and gives 0
        /// when there is no relay or it has no keys.
        /// </summary>
        protected override int GetCompletedMissionCount()
        {
            int count = 0;
            
            RelayManager.RelayInstance relayMode = RelayManager.GetCurrentRelayMode();
            if (relayMode != null && relayMode.levelKeys.Length > 0)
            {
                foreach (string key in relayMode.levelKeys)
                {
                    if (RelayManager.IsLevelKeyComplete(key) && IsLevelValidForQuest(LevelLoader.GetLevelDetailsByKey(key, AccountManager.LevelDifficulty.MAX_DIFF)))
                        count++;
                }
            }

            return count;
        }
    };

    public class CompletePvps : MissionsCompleteQuest
    {
        public CompletePvps(string[] csvEntries, int lineNo)
            : base(csvEntries, lineNo)
        {
        }

        protected override int GetCompletedMissionCount()
        {
            // Only the low 31 bits are kept, so the cast to int is never negative.
            return (int)(AccountManager.Instance.DailyPvpCount & (ulong)0x7FFFFFFF);
        }
    };

	/// <summary>
	/// Achievement rows use their own columns: 0 header, 1 description, 2 achievement key, 3 type,
	/// 4 parameters, 5 rewards, 6 optional prerequisite key, 7 optional icon. The constructor calls
	/// the parameterless base, so questID stays 0 and the quest mask is never used.
	/// </summary>
	public class BaseAchievement : BaseQuest
	{
		private string achievementKey = null;
		private string achievementPrereq = null;

		public BaseAchievement(string[] csvEntries, int lineNo)
		{
			if (csvEntries.Length < 8)
				Debug.LogWarning("Achievement entry has too few values on line # " + lineNo);
			
			local_hdr = csvEntries[0];
			local_des = csvEntries[1];
			iconName = (csvEntries.Length > 7) ? csvEntries[7] : null;
			
			try
			{
				achievementKey = csvEntries[2];
				type = StatBase.ConvertStringToEnumType<DailyQuestType>(csvEntries[3], DailyQuestType.UNDEFINED_TYPE);
				parms = csvEntries[4];
				ParseRewardStringArray(csvEntries[5]);
				if (csvEntries.Length >= 7)
				{
					achievementPrereq = csvEntries[6];
				}
			}
			catch(Exception e)
			{
				Debug.LogWarning("Achievement parsing exception on line # " + lineNo  + ", " + e.ToString());
			}
		}

		/// <summary>
		/// Not active once its key is among completed achievements. A non-empty prerequisite must
		/// already be completed. Nothing here resets daily.
		/// </summary>
		public override bool IsActiveNow()
		{
			if (AccountManager.Instance.Achievements.Contains(achievementKey))
				return false;

			if (null != achievementPrereq && string.Empty != achievementPrereq)
			{
				if (!AccountManager.Instance.Achievements.Contains(achievementPrereq))
					return false; // no getting around that.
			}

			return true;
		}

		/// <summary>
		/// Same sequence as the base claim, except the request carries the achievement key instead
		/// of questID.
		/// </summary>
		public override void ClaimQuest()
		{
			if (IsWaitingOnServerClaim)
				return;

			if (OnDailyQuestStartClaim != null)
				OnDailyQuestStartClaim();
			
			IsWaitingOnServerClaim = true;
			
			ClientRequests.Instance.ClaimAchievement(ReceiveClaimQuestResults, achievementKey);
		}
	}

	/// <summary>
	/// The parameter column is the level key itself.
	/// </summary>
	public class BeatMissionAchievement : BaseAchievement
	{
		private string levelKey;

		public BeatMissionAchievement(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			levelKey = parms;
		}

		/// <summary>
		/// Elite only when the key ends with "Elite", matched case-sensitively.
		/// </summary>
		public bool IsElite()
		{
			if (levelKey.EndsWith("Elite"))
				return true;

			return false;
		}
		
		public override string GetFormattedDescriptionString()
		{
			LevelDetails ld = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "Beat mission {0}", ld.displayName);
		}

		/// <summary>
		/// Needs the achievement to be active and a score entry with a score of at least 0. When
		/// the entry is a ScoredLevelStatus it also needs no revives; other status types pass on
		/// the score alone.
		/// </summary>
		public override bool IsCompleted()
		{
			if (!IsActiveNow())
				return false;

			Level.LevelStatus ltsOut = null;
			if (!AccountManager.Instance.LevelScores.TryGetValue(levelKey, out ltsOut) || ltsOut == null)
				return false;

			Level.ScoredLevelStatus lts = ltsOut as Level.ScoredLevelStatus;

			return (ltsOut.score >= 0 && (lts == null || lts.reviveCount <= 0));
		}

		public override bool HasGoLocation()
		{
			return true;
		}
	}

	/// <summary>
	/// The parameter column is "characterId:requiredLevel". With fewer than two parts it logs and
	/// returns early, leaving characterMeta null, so IsActiveNow is always false.
	/// </summary>
	public class CharacterAtLevel : BaseAchievement
	{
		protected int characterId = 0;
		protected int requiredLevel = 0;
		
		protected CharacterMeta characterMeta;

		public CharacterAtLevel(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
			string[] charLevelRequiredParts = parms.Split(':');
			
			if (charLevelRequiredParts.Length < 2)
			{
				Debug.LogError("CharacterAtLevel achievement parsing error: too few parameters!");
				return;
			}

			try
			{
				characterId = int.Parse(charLevelRequiredParts[0]);
				requiredLevel = int.Parse(charLevelRequiredParts[1]);
				
				characterMeta = CharacterManager.GetCharacterMetaById(characterId);
			}
			catch(Exception e)
			{
				Debug.LogError("CharacterAtLevel achievement parsing exception on line # " + lineNo + ", " + e.ToString());
			}
				
		}

		public override string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "{0} reaches level {1}.", characterMeta.characterName, requiredLevel );
		}

		/// <summary>
		/// Active only when the character's metadata is known, the account owns that character, and
		/// the base achievement checks pass.
		/// </summary>
		public override bool IsActiveNow()
		{
			if (characterMeta == null)
				return false;
			
			CharacterJaltaria cinst = null;
			if (!CharacterManager.Instance.characters.TryGetValue(characterId, out cinst))
				return false;
			
			return base.IsActiveNow();
		}

		public override bool IsCompleted()
		{
			if (!IsActiveNow())
				return false;

			CharacterJaltaria cinst = null;
			if (!CharacterManager.Instance.characters.TryGetValue(characterId, out cinst))
				return false;

			return (cinst.Level >= requiredLevel);
		}

		/// <summary>
		/// A locked character shows level 0; a character the account does not own gives no status
		/// (null).
		/// </summary>
		public override string GetFormattedStatusString()
		{
			CharacterJaltaria cinst = null;
			if (!CharacterManager.Instance.characters.TryGetValue(characterId, out cinst))
				return null;
            
            int lvl = cinst.Level;
            if (!cinst.IsUnlocked)
                lvl = 0;

			return string.Format("{0} / {1}", lvl, requiredLevel);
		}
	}

	/// <summary>
	/// Reuses requiredLevel as the required tier. UnlockedTier is compared after adding 1, so
	/// UnlockedTier 2 satisfies a requirement of 3.
	/// </summary>
	public class CharacterAtTier : CharacterAtLevel
	{
		public CharacterAtTier(string[] csvEntries, int lineNo) : base(csvEntries, lineNo)
		{
		}

		public override string GetFormattedDescriptionString()
		{
			return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(local_des, "{0} reaches tier {1}.", characterMeta.characterName, requiredLevel );
		}

		public override bool IsCompleted()
		{
			if (!IsActiveNow())
				return false;
			
			CharacterJaltaria cinst = null;
			if (!CharacterManager.Instance.characters.TryGetValue(characterId, out cinst))
				return false;
			
			return cinst.UnlockedTier + 1 >= requiredLevel;
		}
		
		public override string GetFormattedStatusString()
		{
			CharacterJaltaria cinst = null;
			if (!CharacterManager.Instance.characters.TryGetValue(characterId, out cinst))
				return null;
			
			return string.Format("{0} / {1}", 1 + cinst.UnlockedTier, requiredLevel);
		}
	}

	public class DailyQuestReader : CsvReader
	{
		public DailyQuestReader(string fileAsText) : base(fileAsText)
		{
		}
		
		/// <summary>
		/// The first row is the header and is skipped. Rows need at least six columns and a
		/// recognised type, and the row number passed on is 1-based for the log messages. Quests
		/// are appended to loadingList without clearing it.
		/// </summary>
		public void Process(List<BaseQuest> loadingList)
		{
			int currentLine = 0;
			while (!EOF)
			{
				string[] row = ReadRow();
				
				++currentLine;

				if (1 == currentLine) // ignore the row defining headers
					continue;
				
				if (row != null && row.Length >= 6)
				{
					DailyQuestType dqt = StatBase.ConvertStringToEnumType<DailyQuestType>(row[3], DailyQuestType.UNDEFINED_TYPE);
					if (dqt != DailyQuestType.UNDEFINED_TYPE)
					{
						BaseQuest bq = null;
						switch(dqt)
						{
						case DailyQuestType.LOCAL_TIME_SPAN:
							bq = new LocalTimeSpanQuest(row, currentLine);
							break;
						case DailyQuestType.COMPLETE_MISSIONS:
							bq = new MissionsCompleteQuest(row, currentLine);
							break;
						case DailyQuestType.COMPLETE_ENDLESS:
							bq = new EndlessCompleteQuest(row, currentLine);
							break;
						case DailyQuestType.BEAT_MISSION_X:
							bq = new BeatMissionAchievement(row, currentLine);
							break;
						case DailyQuestType.CLAIM_N_CHESTS:
							bq = new ClaimChestsQuest(row, currentLine);
							break;
						case DailyQuestType.CHARACTER_AT_LEVEL:
							bq = new CharacterAtLevel(row, currentLine);
							break;
						case DailyQuestType.CHARACTER_AT_TIER:
							bq = new CharacterAtTier(row, currentLine);
							break;
						case DailyQuestType.VIP:
							bq = new DailyVIPQuest(row, currentLine);
							break;
						case DailyQuestType.COMPLETE_DAILY_CHALLENGE:
							bq = new DailyCompleteDailyChallenge(row, currentLine);
							break;
                        case DailyQuestType.COMPLETE_RELAYS:
                            bq = new CompleteRelays(row, currentLine);
                            break;
                        case DailyQuestType.COMPLETE_PVPS:
                            bq = new CompletePvps(row, currentLine);
                            break;
						}
						
						if (bq != null)
							loadingList.Add(bq);
					}
				}
			}
		}
	}

};
