/*
 * One leaderboard source card: it stores the type, the user's rank, the entry count, a level key
 * and an event, labels the card by type, and fills its reward list from the given tiers. The Go
 * button pushes the type, level key and event name into the current scene's UI state, using the
 * same keys the details popup's FetchData reads, then pushes the Leaderboard window.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LeaderboardSourceUI : MonoBehaviour
{
    public Text leaderboardTypeText;
    public AlternateLeaderboardRewardsList leaderboardRewardsList;

    protected LeaderboardManager.LeaderboardType leaderboardType;
    protected EventManager.DisplayEvent theEvent;
    protected string levelKey;
    protected List<LeaderboardManager.LeaderboardRewardRank> leaderboardRewardRanks;
    protected int userRank = -1;
    protected int leaderboardEntryCount = -1;

    // Use this for initialization
    public void Init(List<LeaderboardManager.LeaderboardRewardRank> leaderboardRewardRanksIN, LeaderboardManager.LeaderboardType type, int rank, int entryCount,
        string lk, EventManager.DisplayEvent evt)
    {
        leaderboardType = type;
        userRank = rank;
        leaderboardEntryCount = entryCount;
        theEvent = evt;
        levelKey = lk;
        leaderboardRewardRanks = leaderboardRewardRanksIN;

        // Types other than the four listed, including INVALID, show the literal "UNKNOWN".
        switch (leaderboardType)
        {
            case LeaderboardManager.LeaderboardType.CAMPAIGN:
                leaderboardTypeText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_type_campaign");
                break;
            case LeaderboardManager.LeaderboardType.DAILY_CHALLENGE:
                leaderboardTypeText.text = LocalizationManager.Instance.GetLocalizedString("key_daily_challenge");
                break;
            case LeaderboardManager.LeaderboardType.ENDLESS:
                leaderboardTypeText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_type_endless");
                break;
            case LeaderboardManager.LeaderboardType.RELAY:
                leaderboardTypeText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_type_relay");
                break;
            default:
                leaderboardTypeText.text = "UNKNOWN";
                break;
        }

        // The tiers are passed in by the caller rather than looked up here.
        leaderboardRewardsList.UpdateList(leaderboardRewardRanks, leaderboardType, userRank, leaderboardEntryCount);
    }

    public void OnButtonGoClick()
    {
        UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardType", leaderboardType.ToString());
        UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardLevelKey", levelKey);
        // A null event is pushed as an empty string, so the next window always finds the key.
        UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardEventName", (theEvent == null) ? string.Empty : theEvent.name);
        UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "Leaderboard");
    }
}
