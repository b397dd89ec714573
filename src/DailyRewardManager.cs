/*
 * Loads a CSV table of daily sign-in rewards into a lookup keyed by month and day, and sends a
 * server request to claim one of them. The load either parses the file at once or, when
 * StaticDataManager returns null, waits for its OnDataReady event and then parses. A claim is sent
 * through ClientRequests. The response handler clears the pending flag, reloads account data on
 * success, and raises either the success or the failure delegate.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Signature shared by the success and failure notifications; it carries no data, so listeners must
/// read any state they need themselves.
/// </summary>
public delegate void OnDailyReward();

public static class DailyRewardManager 
{
	public static OnDailyReward OnDailyRewardSuccess;
	public static OnDailyReward OnDailyRewardFailure;

    #region DailyReward

    /// <summary>
    /// Stays true from the first load call until parsing finishes, including while waiting on
    /// OnDataReady, so repeat calls during that wait return at once.
    /// </summary>
    static bool dailyRewardDataLoading = false;
	public static List<DailyRewardRecord> dailyRewardList;
	/// <summary>
	/// Keys are two-digit month followed by two-digit day, e.g. March 5 gives "0305"; a later
	/// record with the same month and day replaces an earlier one.
	/// </summary>
	public static Dictionary<string, DailyRewardRecord> dailyRewardDirectory;
	
	public static void LoadDailyRewardData()
	{
		if (dailyRewardDataLoading)
		{
			return;
		}
		dailyRewardDataLoading = true;
		string fileContents = StaticDataManager.LoadDataFile("Daily_Sign_In_Rewards_DB.csv");
		if (fileContents == null)
		{
			// Removing before adding keeps this handler registered at most once.
			StaticDataManager.OnDataReady -= LoadDailyRewardDbCallback;
			StaticDataManager.OnDataReady += LoadDailyRewardDbCallback;
		}
		else
		{
			LoadDailyRewardDbFromString(fileContents);
		}
	}

	public static void LoadDailyRewardDbCallback() 
	{
		// Unsubscribes first so the handler runs only once per wait.
		StaticDataManager.OnDataReady -= LoadDailyRewardDbCallback;
		LoadDailyRewardDbFromString(StaticDataManager.LoadDataFile("Daily_Sign_In_Rewards_DB.csv"));
	}
	
	/// <summary>
	/// Builds a new directory from scratch, replacing any earlier one, then marks the data set as
	/// loaded and clears the loading guard.
	/// </summary>
	public static void LoadDailyRewardDbFromString (string fileData) {
        List<DailyRewardRecord> rewardList = new List<DailyRewardRecord>();

		DailyRewardReader dailyRewardReader = new DailyRewardReader(fileData);			
		rewardList = dailyRewardReader.Process();	

		dailyRewardDirectory = new Dictionary<string, DailyRewardRecord>();

		foreach(DailyRewardRecord reward in rewardList)
		{
			// For month 12, day 1 this gives "1201"; GetRewardForDate and GetRewardsForMonth build
			// the same format.
			string key = reward.monthOfYearIndex.ToString("00") + reward.dayOfMonthIndex.ToString("00");
			dailyRewardDirectory[key] = reward;
		}
		// mark this dataSet as loaded
		StaticDataManager.SetDataLoadedFlag("DailySignInRewardsDB", true);
        dailyRewardDataLoading = false;
	}

	/// <summary>
	/// The year is ignored and null is returned when no record matches; dailyRewardDirectory must
	/// already have been built by LoadDailyRewardDbFromString.
	/// </summary>
	public static DailyRewardRecord GetRewardForDate(DateTime rewardDate)
	{
		int dayOfMonth 		= rewardDate.Day;
		int monthOfYear 	= rewardDate.Month;

		string key = monthOfYear.ToString("00") + dayOfMonth.ToString("00");

		DailyRewardRecord reward = null;
		dailyRewardDirectory.TryGetValue(key, out reward);
		return reward;
	}

	public static List<DailyRewardRecord> GetRewardsForMonth(DateTime rewardDate)
	{
		List<DailyRewardRecord> rewardList = new List<DailyRewardRecord>();
		int monthOfYear 	= rewardDate.Month;
		// Tries days 1 to 31 for every month and skips days with no record, so the result is in
		// day order and may be shorter than the month.
		for (int day = 1; day < 32; day++)
		{
			string key = monthOfYear.ToString("00") + day.ToString("00");

			DailyRewardRecord reward = null;
			if (dailyRewardDirectory.TryGetValue(key, out reward))
			{
				rewardList.Add(reward);
			}
		}
		return rewardList;
	}

	static bool claimInProgress = false;
	public static void ReceiveClaimDailyRewardResults (UnityEngine.WWW request, float timer)
	{
		// Cleared before the outcome is checked, so a new claim can be sent after either a success
		// or a failure.
		claimInProgress = false;
		if (ClientRequests.DidRequestError(request, timer, "ClaimDailySignInReward"))
		{
			if (OnDailyRewardFailure != null)
			{
				OnDailyRewardFailure();
			}
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_open_chest", string.Empty), null, false);
			Analytics.LogAnalytic("Errors", new object[]{"Type", "ClaimDailyRewardFailed"});
		}
		else
		{
			JSONObject json = new JSONObject(request.text, false);
			// A response that parses but carries this field counts as a failure; its value is used
			// as a localization key, with fallback text shown when no string exists.
			if (json.HasField("lootchesterrorcode"))
			{			
				if (OnDailyRewardFailure != null)
				{
					OnDailyRewardFailure();
				}
				string lootChestErrorCode = JsonUtils.GetFieldStringFromJSON(json, "lootchesterrorcode", null);
				string msgText = LocalizationManager.Instance.GetLocalizedString(lootChestErrorCode, "ERROR TEXT NOT FOUND");
				MenuUIManager.Instance.ShowMsgBox(msgText, null, false);
			}
			else
			{	
				// we changed loot boxes to pull from user_items. Need to reload user info or they will not see their loot.
				AccountManager.Instance.FromJSON(json);
				if (OnDailyRewardSuccess != null)
				{
					OnDailyRewardSuccess();
				}
			}
		}	
	}
	
	public static void ClaimDailyReward(DailyRewardRecord reward)
	{
		// Repeat calls are ignored while a request is outstanding; ReceiveClaimDailyRewardResults
		// clears the flag.
		if(!claimInProgress)
		{
			ClientRequests.Instance.ClaimDailyReward(ReceiveClaimDailyRewardResults, CharacterManager.Instance.SelectedCharacter.Meta.id, reward.monthOfYearIndex, reward.dayOfMonthIndex);
			claimInProgress = true;
		}
	}
	#endregion
}
