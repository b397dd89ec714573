/*
 * Popup showing the user's current rank with its percentile, the reward tiers for a leaderboard
 * type, and a countdown to the next daily reset. Init loads the reward database if it is not
 * loaded yet, so the list can look up tiers. UpdateDisplay reads the type, rank and entry count
 * from the scene's UI state before filling the list. Update refreshes the countdown every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LeaderboardRewardsPopup : BaseWindow
{
    public GameObject currentRankGroup;
    public Text currentRankText;
    public LeaderboardRewardsList leaderboardRewardsList;
    public Text rewardsTimeText;

    protected LeaderboardManager.LeaderboardType leaderboardType;
    protected int userRank = -1;
    protected int leaderboardEntryCount = -1;

    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        if (!StaticDataManager.IsDataLoaded("JALTARIALeaderboardRewardsDB"))
        {
            LeaderboardManager.LoadLeaderboardRewardData();
        }
        base.Init(f, w, editorMode);
    }

    public override void UpdateDisplay(string sceneKey)
    {
        Dictionary<string, string> uiState = UIStateManager.Instance.GetCurrentUIState(sceneKey);
        string tmp = string.Empty;

        if (uiState.TryGetValue("SelectedLeaderboardType", out tmp))
        {
            // Enum.Parse throws ArgumentException when the pushed name is not a member of the
            // enum.
            leaderboardType = (LeaderboardManager.LeaderboardType)Enum.Parse(typeof(LeaderboardManager.LeaderboardType), tmp);
        }

        if (uiState.TryGetValue("LeaderboardUserRank", out tmp))
        {
            // A value that fails to parse sets the rank to 0, which then shows "--".
            int.TryParse(tmp, out userRank);
        }

        if(uiState.TryGetValue("LeaderboardEntryCount", out tmp))
        {
            int.TryParse(tmp, out leaderboardEntryCount);
        }

        if(userRank > 0 && leaderboardEntryCount > 0)
        {
            // Example: rank 25 of 200 entries gives 12.5, which is floored to 12 and shown as "25
            // (Top 12%)".
            int percent = Mathf.FloorToInt(((float)userRank / (float)leaderboardEntryCount * 100));
            string percentString = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("key_top_percent", "Top {0}%", percent.ToString());
            currentRankText.text = userRank.ToString() + " (" + percentString + ")";
        }
        else
        {
            currentRankText.text = "--";
        }

        // The list gets the raw rank and count even when they are -1 or 0, and no item filter.
        leaderboardRewardsList.UpdateList(leaderboardType, userRank, leaderboardEntryCount);
        UpdateCountdown();
        base.UpdateDisplay(sceneKey);
    }

    private void UpdateCountdown()
    {
        // The reset is the start of the next 24-hour interval after the current UTC time, so the
        // label counts down toward it.
        DateTime resetTime = AccountManager.GetNextIntervalStartTime(DateTime.UtcNow, new TimeSpan(24, 0, 0));
        TimeSpan interval = resetTime - DateTime.UtcNow;
        rewardsTimeText.text = StringUtils.ToTimeString(interval);
    }

    private void Update()
    {
        UpdateCountdown();
    }
}
