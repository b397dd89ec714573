/*
 * Shows one leaderboard (campaign, daily challenge, relay, endless or a single level) with the
 * local player's name, rank, score, difficulty icon, rewards and a countdown. UpdateDisplay fills
 * the header, then DoUserListUpdate sends one of three server requests whose reply reaches
 * LeaderboardRequestCallback and then UpdateList, which sets rank and score, refreshes rewards
 * from the new userRank and may scroll to the player's row. Inherited fields such as
 * leaderboardType, levelKey, levelDetails, userRank and userCenterList carry state between these
 * calls. OnClickRandomMatch starts a separate request that ends in RandomReplayDataCallback, which
 * writes an opponent ghost to disk before pushing the next window.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class LeaderboardWindow : FriendsListWindowBase
{
    public Text leaderboardTitle;
    public Toggle friendsToggle;
    public Text playerName;
    public Text playerRank;
    public Text playerScore;
    public GameObject difficultyGroup;
    public Image difficultyIcon;
    /// <summary>
    /// Indexed directly by the stored difficulty value; a value below zero or at or past the array
    /// length hides the difficulty display.
    /// </summary>
    public Sprite[] difficultySprites;
    public GameObject rewardsGroup;
    public Text noRewardText;
    public Text rewardsTitleText;
    /// <summary>
    /// Filled by UpdateRewardsList with the reward tier for the player's rank, or the top tier when
    /// the player is unranked.
    /// </summary>
    public InventoryList rewardsList;

    /// <summary>
    /// Optional; when unassigned, UpdateCountdown returns at once, so the per-frame Update does
    /// nothing.
    /// </summary>
    public Text leaderboardCountdown;

    /// <summary>
    /// Shown only for the campaign leaderboard, where it carries the account's ranking score.
    /// </summary>
    public Text campaignScoreText;

    // Used to let player play a person's mission
    public Button randomMatchButton;

    /// <summary>
    /// FetchData is called before any step that reads leaderboardType, levelKey or levelDetails,
    /// and base.UpdateDisplay runs last. Rank, score and list rows are not set here; they arrive
    /// later through the request started by DoUserListUpdate.
    /// </summary>
    public override void UpdateDisplay(string sceneKey)
    {
        FetchData(sceneKey);

        if (leaderboardTitle != null && playerName != null)
        {
            leaderboardTitle.text = LeaderboardsListItem.GetLeaderboardModeTitle(leaderboardType, levelKey);

            // Temporary users show "-" rather than an account name.
            if (AccountManager.Instance.TemporaryUser)
            {
                playerName.text = "-";
            } 
            else
            {
                playerName.text = AccountManager.Instance.AccountName;
            }
        }

        UpdateDifficulty();

        UpdateCountdown();

        // update user list
        DoUserListUpdate();

        // The random match button appears only when SingleMissionMode is true, that is for a
        // non-relay leaderboard that has level details.
        randomMatchButton.gameObject.SetActive(SingleMissionMode());

        if (leaderboardType == LeaderboardManager.LeaderboardType.CAMPAIGN)
        {
            campaignScoreText.gameObject.SetActive(true);
            // A ranking score of zero or below shows "--"; otherwise "N0" adds group separators
            // and drops decimals, e.g. 1234567 becomes "1,234,567" under an English culture.
            campaignScoreText.text = AccountManager.Instance.RankingScore <= 0 ? "--" : AccountManager.Instance.RankingScore.ToString("N0");
        }
        else
        {
            campaignScoreText.gameObject.SetActive(false);
        }

        // hasRewards is kept as a field so UpdateList can rebuild the rewards once the server
        // reply sets a new userRank; at this point userRank may still hold its earlier value.
        hasRewards = LeaderboardManager.GetLeaderboardRewardsList(leaderboardType) != null;
        rewardsGroup.SetActive(hasRewards);
        if (hasRewards)
        {
            UpdateRewardsList();
        }

        base.UpdateDisplay(sceneKey);
    }

    /// <summary>
    /// Runs once per display and again every frame from Update, so the text counts down live.
    /// Campaign hides the label, relay always shows time to the next one-day interval, and daily
    /// challenge and endless set and show it only while their event is inside its time window,
    /// otherwise leaving the label as it was.
    /// </summary>
    public void UpdateCountdown()
    {
        if (leaderboardCountdown == null)
        {
            return;
        }

        switch (leaderboardType)
        {
            case LeaderboardManager.LeaderboardType.CAMPAIGN:
                {
                    leaderboardCountdown.gameObject.SetActive(false);
                }
                break;
            case LeaderboardManager.LeaderboardType.DAILY_CHALLENGE:
                {
                    if (leaderboardEvent.IsInTimeWindow())
                    {
                        leaderboardCountdown.text = StringUtils.ToTimeString(leaderboardEvent.TimeTillEnding());
                        leaderboardCountdown.gameObject.SetActive(true);
                    }
                }
                break;
            case LeaderboardManager.LeaderboardType.RELAY:
                {
                    // Recomputed on every call: the next start of a one-day interval minus the
                    // current UTC time, e.g. a next start six hours away gives a TimeSpan of
                    // 6:00:00 for ToTimeString.
                    TimeSpan timeLeft = AccountManager.GetNextIntervalStartTime(DateTime.UtcNow, TimeSpan.FromDays(1)) - DateTime.UtcNow;
                    leaderboardCountdown.text = StringUtils.ToTimeString(timeLeft);
                    leaderboardCountdown.gameObject.SetActive(true);
                }
                break;
            case LeaderboardManager.LeaderboardType.ENDLESS:
                {
                    if (leaderboardEvent.IsInTimeWindow())
                    {
                        leaderboardCountdown.text = StringUtils.ToTimeString(leaderboardEvent.TimeTillEnding());
                        leaderboardCountdown.gameObject.SetActive(true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The difficulty comes from the player's saved status for levelKey; the icon can show only
    /// when the level lets difficulty be chosen or the leaderboard is relay.
    /// </summary>
    public void UpdateDifficulty()
    {
        if (difficultyGroup == null) 
        {
            return;
        }

        int diff = GetSelectedDifficultyForLevelScore(levelKey);
        
        bool canDiff = levelDetails != null && levelDetails.selectableArduousness;
        // Relay counts as having a selectable difficulty even when levelDetails is null.
        canDiff = canDiff || leaderboardType == LeaderboardManager.LeaderboardType.RELAY;

        UpdateDifficultyIcon(difficultyGroup, difficultyIcon, difficultySprites, diff, canDiff);
    }

    /// <summary>
    /// Returns the player's stored arduousness for the level, or -1 when the key is null or the
    /// account has no status for it; -1 makes UpdateDifficultyIcon hide everything.
    /// </summary>
    static public int GetSelectedDifficultyForLevelScore(string inLevelKey)
    {
        if (inLevelKey != null)
        {
            Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(inLevelKey);
            if (status != null)
            {
                return status.arduousness;
            }
        }

        return -1;
    }

    /// <summary>
    /// Three outcomes: diff out of range hides both group and icon; in range with canDiff shows
    /// both and sets diffSprites[diff]; in range without canDiff hides only the group. With three
    /// sprites, diff 3 hides all, while diff 1 and canDiff shows sprite 1.
    /// </summary>
    static public void UpdateDifficultyIcon(GameObject diffGrp, Image diffIcon, Sprite[] diffSprites, int diff, bool canDiff)
    {
        if (diff < 0 || diff >= diffSprites.Length)
        {
            diffGrp.SetActive(false);
            diffIcon.gameObject.SetActive(false);
        }
        else if (canDiff)
        {
            diffGrp.SetActive(true);
            diffIcon.gameObject.SetActive(true);
            diffIcon.sprite = diffSprites[diff];
        }
        else
        {
            diffGrp.SetActive(false);
        }
    }

    /// <summary>
    /// A ranked player (userRank above zero) sees the tier for their own rank, or the no-reward
    /// text when the lookup returns no tier for that rank; an unranked player sees the rank-1 tier
    /// as a preview. leaderboardEntryCount goes to the lookup along with the rank.
    /// </summary>
    private void UpdateRewardsList()
    {
        if (userRank > 0)
        {
            rewardsTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_current_rewards");

            LeaderboardManager.LeaderboardRewardRank rewardRank = LeaderboardManager.GetLeaderboardRewardsForRank(leaderboardType, userRank, leaderboardEntryCount);
            if (rewardRank != null)
            {
                rewardsList.UpdateList(rewardRank.rewards, EquipSlot.NONE, false, false);
                noRewardText.gameObject.SetActive(false);
            }
            else
            {
                rewardsList.Clear();
                noRewardText.gameObject.SetActive(true);
            }
        }
        else
        {
            rewardsTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_top_rewards");

            noRewardText.gameObject.SetActive(false);
            // Unranked case: the rank-1 tier is shown and the no-reward text stays hidden; with no
            // tier, the list is left as it is.
            LeaderboardManager.LeaderboardRewardRank topRank = LeaderboardManager.GetLeaderboardRewardsForRank(leaderboardType, 1, leaderboardEntryCount);
            if (topRank != null)
            {
                rewardsList.UpdateList(topRank.rewards, EquipSlot.NONE, false, false);
            }
        }
    }

    /// <summary>
    /// Unity calls this every frame; only the countdown text is refreshed here.
    /// </summary>
    virtual public void Update() 
    {
        UpdateCountdown();
    }

    /// <summary>
    /// Shows a waiting box with a 3.0 timeout, clears the rows, then picks the relay request, the
    /// per-level request when a level key and its details exist, or the general one. lastRequest
    /// records which was sent so the callback's error check can name it; userCenterList asks for
    /// entries around the player and the toggle asks for friends only.
    /// </summary>
    public override void DoUserListUpdate()
    {
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard"), 3.0f);

        friendsList.Clear();

        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            lastRequest = "GetRelayLeaderboard";
            ClientRequests.Instance.GetRelayLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, userCenterList, friendsToggle.isOn);
        }
        else if (levelKey != null && levelKey != string.Empty && levelDetails != null)
        {
            lastRequest = "GetLevelLeaderboard";
            ClientRequests.Instance.GetLevelLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, levelKey, userCenterList, friendsToggle.isOn);
        }
        else
        {
            lastRequest = "GetLeaderboard";
            ClientRequests.Instance.GetLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, userCenterList, friendsToggle.isOn);
        }
    }

    /// <summary>
    /// True only for a non-relay leaderboard with level details, which decides whether the random
    /// match button is shown.
    /// </summary>
    protected override bool SingleMissionMode()
    {
        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            return false;
        }

        if (levelDetails != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// On a failed request a message box is shown, an analytic is logged and null goes to
    /// UpdateList, so the header stays as it was while the base class still runs. The name-change
    /// popup check follows every reply, failed or not.
    /// </summary>
    protected override void LeaderboardRequestCallback(WWW request, float timer)  
    {
        JSONObject friendsInfo = null;
        if (ClientRequests.DidRequestError(request, timer, lastRequest))
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_retrieve_friend_data"));
            friendsInfo = null;
            // log analytics
            Analytics.LogAnalytic("Errors", "Type", "GetFriendFailed");
        }
        else
        {
            friendsInfo = new JSONObject(request.text);
        }

        UpdateList(friendsInfo);

        ChangeNamePopup.CheckChangeNamePopup();
    }

    /// <summary>
    /// Header fields change only when friendsInfo is non-null; the base list update, rewards and
    /// snapping run either way.
    /// </summary>
    public override void UpdateList(JSONObject friendsInfo, IComparer<LeaderboardUserMeta> compareFunc = null)
    {
        if (friendsInfo != null)
        {
            // A reply without "UserRank" gives -1, which shows "--" and counts as unranked for the
            // score and rewards.
            userRank = JsonUtils.GetFieldIntFromJSON(friendsInfo, "UserRank", -1);

            if (playerRank != null)
            {
                playerRank.text = userRank <= 0 ? "--" : userRank.ToString();
            }
            if (playerScore != null)
            {
                // Relay score comes from the current relay's total and does not depend on rank.
                if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
                {
                    int score = RelayManager.GetRelayTotalScoreForCurrentRelay();
                    playerScore.text = score <= 0 ? "--" : score.ToString("N0");
                }
                else
                {
                    // Non-relay score shows only for a ranked player: the level's own score on a
                    // level leaderboard, otherwise the account ranking score, each "--" when zero
                    // or below.
                    if (userRank > 0)
                    {
                        if (levelKey != null && levelKey != string.Empty && levelDetails != null)
                        {
                            int score = AccountManager.Instance.GetScoreForLevel(levelKey);
                            playerScore.text = score <= 0 ? "--" : score.ToString("N0");
                        }
                        else
                        {
                            playerScore.text = AccountManager.Instance.RankingScore <= 0 ? "--" : AccountManager.Instance.RankingScore.ToString("N0");
                        }
                    }
                    else
                    {
                        playerScore.text = "--";
                    }
                }
            }
        }

        base.UpdateList(friendsInfo);

        // Rewards are rebuilt here because userRank has just been set from the reply.
        if (hasRewards)
        {
            UpdateRewardsList();
        }

        // Centring is done only when the list was requested around the player and a local user row
        // exists.
        if (userCenterList && friendsList.localUser != null)
        {
            RectTransform itemTransform = friendsList.localUser.GetComponent<RectTransform>();
            if (itemTransform != null)
            {
                StartCoroutine(SnapTo(itemTransform));
            }
        }
    }

    /// <summary>
    /// Coroutine started from UpdateList. It waits for the end of the frame and forces a canvas
    /// update so the rows have their layout, then moves the content so the target row lines up with
    /// the viewport.
    /// </summary>
    public IEnumerator SnapTo(RectTransform target)
    {
        ScrollRect scroll = friendsList.gameObject.GetComponent<ScrollRect>();
        RectTransform scrollTransform = friendsList.gameObject.GetComponent<RectTransform>();

        if (scroll != null && scrollTransform != null)
        {
            // wait for the UI to finish drawing
            yield return new WaitForEndOfFrame();

            // recalculate the UI layout
            Canvas.ForceUpdateCanvases();

            // Hackish: adding an object's height in a horizontal layout group
            // to the position fixes vertical snapping
            Vector2 newPos = (Vector2)scroll.transform.InverseTransformPoint(scroll.content.position)
                             - (Vector2)scroll.transform.InverseTransformPoint(target.position);
            // The horizontal position of the content is kept, so only vertical scrolling changes.
            newPos.x = scroll.content.anchoredPosition.x;
            newPos.y = newPos.y - target.rect.height;

            scroll.content.anchoredPosition = newPos;
        }

        yield return null;
    }

    /// <summary>
    /// Clears the centring flag read by DoUserListUpdate and UpdateList, then ForceRefresh.
    /// </summary>
    public void OnClickToTop()
    {
        userCenterList = false;
        ForceRefresh();
    }

    /// <summary>
    /// Sets the centring flag so the next request asks for entries around the player and UpdateList
    /// scrolls to their row.
    /// </summary>
    public void OnClickToMe()
    {
        userCenterList = true;
        ForceRefresh();
    }

    public void OnClickSearch()
    {
        OpenOther("LeaderboardsSearchPopup");
    }

    /// <summary>
    /// Availability is checked on the level's MAX_DIFF details with the account's arduousness. When
    /// available, the key is stored, the old ghost file is removed and a random replay is
    /// requested; otherwise, given a non-null key, the reason is shown to the player.
    /// </summary>
    public void OnClickRandomMatch()
    {
        int level_availability_code;
        int player_score;
        bool played;

        level_availability_code = LevelMeta.CheckLevelAvailability(LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF), out player_score, out played, AccountManager.Instance.Arduousness);

        // To play another player's mission, the level needs to be have been unlocked
        if (level_availability_code == (int)LevelMeta.AvailabilityCode.Available)
        {
            // Stored before the request, which reads the key back from the account.
            AccountManager.Instance.ChallengeLevelKey = levelKey;

            // Needs to be removed since we want to only play back the player's ghost
            File.Delete(Level.GetChallengeGhostModeFilename());

            // Ask server to use a challenge ghost
            ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_waiting_for_account_data"), 3.0f);
            ClientRequests.Instance.GetRandomReplayData(RandomReplayDataCallback, AccountManager.Instance.ChallengeLevelKey);
        }
        else if (levelKey != null)
        {
            // Alert player why they can't play
            LevelMeta.ShowNotAvailableReason(level_availability_code, LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF), -1);
        }
    }

    /// <summary>
    /// Rank and entry count are pushed as strings for the rewards popup to read.
    /// </summary>
    public void OnClickRewardDetails()
    {
        PushVar("LeaderboardUserRank", userRank.ToString());
        PushVar("LeaderboardEntryCount", leaderboardEntryCount.ToString());

        OpenOther("LeaderboardRewardsPopup");
    }

    /// <summary>
    /// friendOnlyMode mirrors the toggle, while DoUserListUpdate reads the toggle's isOn directly.
    /// </summary>
    public void OnFriendToggleChanged()
    {
        friendOnlyMode = friendsToggle.isOn;
        ForceRefresh();
    }

    /// <summary>
    /// Hides the waiting box, then on failure logs, shows a message and records an analytic. On
    /// success it decodes the base64 "ghostData", takes the opponent from "userData", writes the
    /// ghost bytes to the challenge file, resets and sets challenger stats, turns on challenge mode
    /// and pushes the next window.
    /// </summary>
    private void RandomReplayDataCallback(WWW request, float timer)
    {
        ModeManager.Instance.HideWaitingBox();

        JSONObject gameData = null;
        if (ClientRequests.DidRequestError(request, timer, "GetRandomReplayData"))
        {
            gameData = null;
            Debug.LogError("ERROR: GetReplayData failed, could not fetch replay data!");
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_replay_data", "Could not fetch replay data!"));
            // log analytics
            Analytics.LogAnalytic("Errors", "Type", "GetReplayDataFailed");
        }
        else
        {
            gameData = new JSONObject(request.text);
            string ghostbase64 = JsonUtils.GetFieldStringFromJSON(gameData, "ghostData", string.Empty);
            byte[] ghostBytes = Convert.FromBase64String(ghostbase64);

            JSONObject userData = gameData.GetField("userData");
            // The first userData key that parses as a long becomes the opponent ID and its entry
            // the opponent data; keys that don't parse are skipped, and with none parsing both
            // account fields are left unchanged.
            for (int userIter = 0; userIter < userData.keys.Count; ++userIter)
            {
                long result = -1;
                if (long.TryParse(userData.keys[userIter], out result))
                {
                    AccountManager.Instance.ChallengeOpponentID = result;
                    AccountManager.Instance.ChallengeOpponentData = userData.list[userIter].ToString();
                    break;
                }
            }

            // FileMode.Create replaces any existing file, and FileShare.None keeps other opens out
            // while writing.
            Stream stream = new FileStream(Level.GetChallengeGhostModeFilename(), FileMode.Create, FileAccess.Write, FileShare.None);
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(ghostBytes, 0, ghostBytes.Length);
            writer.Flush();

            writer.Close();

            // Stats are cleared before being set from this reply's data and ghost bytes.
            AccountManager.Instance.ClearChallengerScoreStats();

            AccountManager.Instance.SetChallengerScoreStats(gameData, ghostBytes);

            // onwards to launching the race
            AccountManager.Instance.ChallengeMode = true;

            // go to mission carousel or difficulty select
            LevelDetails levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
            // This local levelDetails, looked up at MAX_DIFF, hides the inherited field of the
            // same name inside this method.
            LevelLoader.ZoneDetails zoneDetails = LevelLoader.GetZoneDetailsFromLevel(levelDetails);
            if (levelDetails != null && zoneDetails != null)
            {
                // The setting of the zone to preview helps the carousel realize that it should pin
                // the selected level when coming back from Random Match in case the player doesn't play this mission but
                // instead chooses a different chapter to play.
                PushVar("MissionPreviewZoneKey", zoneDetails.name);
                PushVar("MissionPreviewLevelKey", levelKey);

                // Levels with selectable difficulty go to difficulty select first; others go
                // straight to the versus mission preview.
                if (levelDetails.selectableArduousness)
                {
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow");
                }
                else
                {
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "VSMissionPreview");
                }
            }
        }
    }
}
