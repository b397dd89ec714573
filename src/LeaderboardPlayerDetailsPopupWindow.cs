/*
 * Shows one leaderboard entry in a popup: name, rank, score, difficulty icon, the fighters used,
 * and follow, unfollow and challenge buttons. UpdateDisplay first calls FetchData, which reads the
 * level key, leaderboard type, event name, account ID and serialized user entry from the current
 * scene's UI state, then fills labels, toggles buttons and builds the heading and character
 * panels. Relay leaderboards show characters built from the entry's relayData, while
 * single-mission leaderboards show the account's replay character. The follow and unfollow
 * callbacks push an edited copy of the entry back into UI state, set FriendListHasChanged and call
 * ForceRefresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardPlayerDetailsPopupWindow : BaseWindow
{
    public Text playerName;
    public Text playerRank;
    public Text playerScore;
    public Image difficultyIcon;
    public Sprite[] difficultySprites;

    public Text contextHeading;
    public GameObject multiCharacterPanel;
    public CharacterList relayCharacterList;
    public GameObject relayCharacterIconPrefab;
    public GameObject singleCharacterPanel;
    public CharacterList singleCharacterList;
    public GameObject singleCharacterIconPrefab;

    public Button challengeButton;

    public Button followButton;

    public Button unfollowButton;

    protected string levelKey;
    protected LevelDetails levelDetails;
    /// <summary>
    /// Stays INVALID until FetchData parses a pushed type. Every mode check compares it against
    /// RELAY.
    /// </summary>
    protected LeaderboardManager.LeaderboardType leaderboardType = LeaderboardManager.LeaderboardType.INVALID;
    protected EventManager.DisplayEvent leaderboardEvent;
    protected LeaderboardUserMeta selectedUserEntry;
    /// <summary>
    /// Written by long.TryParse in FetchData, which sets it to 0 when the pushed ID is missing or
    /// not numeric.
    /// </summary>
    protected long selectedUserAccountID = -1;

    /// <summary>
    /// Holder object passed to CharacterJaltaria.FromJSON for each relay character.
    /// </summary>
    protected GameObject chrGO;
    protected CharacterJaltaria selectedCharacter;

    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        // Holder object passed to CharacterJaltaria.FromJSON when relay characters are built. It is
        // destroyed in OnDestroy.
        chrGO = new GameObject();

        // Opening the popup resets the flag to "False". Only a successful follow or unfollow sets
        // it to "True".
        UIStateManager.Instance.PushCurrentSceneVar("FriendListHasChanged", false.ToString());

        // Now for any other needed init, call the inherited (i.e. standard) routine.
        base.Init(f, w, editorMode);
    }


    protected override void OnDestroy()
    {
        if (chrGO != null)
        {
            Destroy(chrGO);
        }
        base.OnDestroy();
    }

    protected void FetchData(string sceneKey)
    {
        Dictionary<string, string> uiState = UIStateManager.Instance.GetCurrentUIState(sceneKey);

        // ok, get and unpack the pushed vars that got pushed by the leaderboard window.
        uiState.TryGetValue("SelectedLeaderboardLevelKey", out levelKey);
        levelDetails = null;

        // Level details are looked up only for a non-empty key, at MAX_DIFF. Otherwise they stay
        // null, which turns off single-mission mode.
        if (levelKey != null && levelKey != string.Empty)
        {
            levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
        }

        string tmp = null;
        uiState.TryGetValue("SelectedLeaderboardType", out tmp);
        // A missing or unrecognised type string falls back to INVALID.
        leaderboardType = StatBase.ConvertStringToEnumType<LeaderboardManager.LeaderboardType>(tmp, LeaderboardManager.LeaderboardType.INVALID);

        string eventName = null;
        uiState.TryGetValue("SelectedLeaderboardEventName", out eventName);
        leaderboardEvent = EventManager.GetEventByName(eventName, true);

        string userIDString = null;
        uiState.TryGetValue("SelectedLeaderboardUserID", out userIDString);
        // The entry is rebuilt only when the ID parses. Its JSON comes from
        // SelectedLeaderboardUserEntry, which is also where the follow callbacks store their
        // edited copy.
        if (long.TryParse(userIDString, out selectedUserAccountID))
        {
            // this is the specific user account ID that was selected in the previous screen, so that we can render it.
            string userEntry = null;
            uiState.TryGetValue("SelectedLeaderboardUserEntry", out userEntry);
            selectedUserEntry = new LeaderboardUserMeta(selectedUserAccountID, new JSONObject(userEntry), leaderboardType, levelKey);
        }

        // This must run after leaderboardType and levelDetails are set above, because
        // SingleMissionMode reads both.
        if (AccountManager.Instance.ReplayCharacter != null && SingleMissionMode())
        {
            selectedCharacter = AccountManager.Instance.ReplayCharacter;
        }
    }

    public override void UpdateDisplay(string sceneKey)
    {
        FetchData(sceneKey);

        if (selectedUserEntry != null)
        {
            playerName.text = selectedUserEntry.userName;
            // A rank or score of zero or less shows "--". "N0" adds group separators with no
            // decimals, so 1234567 becomes "1,234,567" under an en-US culture.
            playerRank.text = selectedUserEntry.rank <= 0 ? "--" : selectedUserEntry.rank.ToString();
            playerScore.text = selectedUserEntry.score <= 0 ? "--" : selectedUserEntry.score.ToString("N0");
        }

        // The final flag is true when the level allows selectable arduousness or the board is
        // RELAY. && binds tighter than ||, so a RELAY board needs no level details.
        LeaderboardWindow.UpdateDifficultyIcon(difficultyIcon.gameObject, difficultyIcon, difficultySprites, LeaderboardWindow.GetSelectedDifficultyForLevelScore(levelKey), levelDetails != null && levelDetails.selectableArduousness || leaderboardType == LeaderboardManager.LeaderboardType.RELAY);

        // A missing isFriend field counts as not a friend.
        bool userInfoIsFriend = JsonUtils.GetFieldBoolFromJSON(selectedUserEntry.userJson, "isFriend", false);
        // Neither follow button appears when the selected entry is the player's own account.
        followButton.gameObject.SetActive(!userInfoIsFriend && selectedUserAccountID != AccountManager.Instance.AccountID);
        unfollowButton.gameObject.SetActive(userInfoIsFriend && selectedUserAccountID != AccountManager.Instance.AccountID);
        // Challenge appears only in single-mission mode. It also needs either no local challenge
        // info or a selected rank smaller than the local rank. For example, rank 3 against a local
        // rank of 10 shows it.
        challengeButton.gameObject.SetActive(SingleMissionMode() &&
            (AccountManager.Instance.ChallengeLocalUserInfo == null || selectedUserEntry.rank < AccountManager.Instance.ChallengeLocalUserInfo.rank));

        UpdateHeading();

        UpdateCharacterDisplay();

        // this call should always be last.
        base.UpdateDisplay(sceneKey);
    }

    /// <summary>
    /// Builds a display-only character with fixed values: XP 1000, tiers 0, and the given character
    /// ID.
    /// </summary>
    public CharacterJaltaria GetFakeRelayCharacter(GameObject go, int characterID)
    {
        JSONObject characterInfo = new JSONObject();
        characterInfo.AddField("xp", 1000);
        characterInfo.AddField("selectedtier", 0);
        characterInfo.AddField("unlockedtier", 0);
        characterInfo.AddField("characterid", characterID);
        return CharacterJaltaria.FromJSON(go, characterInfo);
    }

    /// <summary>
    /// Returns an empty dictionary when there is no entry or no user JSON.
    /// </summary>
    private Dictionary<int, CharacterJaltaria> GetRelayCharacterDict()
    {
        Dictionary<int, CharacterJaltaria> retDict = new Dictionary<int, CharacterJaltaria>();
        if (selectedUserEntry != null && selectedUserEntry.userJson != null)
        {
            JSONObject relayData = selectedUserEntry.userJson.GetField("relayData");
            // Each level state that has a level key and reports IsCurrent adds a character.
            // Entries are keyed by characterType, so two levels with the same type keep only the
            // last one.
            foreach (JSONObject levelInfo in relayData.list)
            {
                RelayManager.RelayLevelState levelState = new RelayManager.RelayLevelState(levelInfo);
                if (levelState.levelKey != null && levelState.IsCurrent())
                {
                    retDict[levelState.characterType] = GetFakeRelayCharacter(chrGO, levelState.characterType);
                }
            }
        }
        return retDict;
    }

    private void UpdateCharacterDisplay()
    {
        // Both panels are hidden and both lists cleared first, so no icons remain from an earlier
        // mode. A board that is neither relay nor single-mission ends with nothing shown.
        multiCharacterPanel.SetActive(false);
        singleCharacterPanel.SetActive(false);
        relayCharacterList.Clear();
        singleCharacterList.Clear();

        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            multiCharacterPanel.SetActive(true);
            relayCharacterList.UpdateList(GetRelayCharacterDict());
        }
        else if (SingleMissionMode())
        {
            singleCharacterPanel.SetActive(true);
            // Without a replay character the single panel is shown but left empty.
            if (selectedCharacter != null)
            {
                Dictionary<int, CharacterJaltaria> characters = new Dictionary<int, CharacterJaltaria>();
                characters[selectedCharacter.Meta.id] = selectedCharacter;
                singleCharacterList.UpdateList(characters);
            }
        }
    }

    /// <summary>
    /// Makes the same three-way choice as UpdateCharacterDisplay, so the heading matches whichever
    /// panel is visible.
    /// </summary>
    private void UpdateHeading()
    {
        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            contextHeading.gameObject.SetActive(true);
            contextHeading.text = LocalizationManager.Instance.GetLocalizedString("key_relay_fighters_used");
        }
        else if (SingleMissionMode())
        {
            contextHeading.gameObject.SetActive(true);
            contextHeading.text = LocalizationManager.Instance.GetLocalizedString("key_fighter_used");
        }
        else
        {
            contextHeading.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True only for a non-relay board whose level details resolved in FetchData.
    /// </summary>
    private bool SingleMissionMode()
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

    public void OnClickChallenge()
    {
        if (SingleMissionMode() && levelDetails != null)
        {
            // ChallengeMode is set before the next window opens. Levels with selectable
            // arduousness go through difficulty selection first, and others go straight to the
            // mission preview.
            AccountManager.Instance.ChallengeMode = true;

            if (levelDetails.selectableArduousness)
            {
                OpenOther("DifficultySelectWindow");
            }
            else
            {
                OpenOther("VSMissionPreview");
            }
        }
    }

    public void OnFollowClick()
    {
        // The waiting box stays up until AddFriendByUserAccountIDCallback hides it.
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_wait_update_friends", "Updating friends"), 3f);
        ClientRequests.Instance.AddFriendByUserAccountID(AddFriendByUserAccountIDCallback, selectedUserAccountID);
    }

    public void AddFriendByUserAccountIDCallback(WWW request, float timer)
    {
        ModeManager.Instance.HideWaitingBox();
        if (!ClientRequests.DidRequestError(request, timer, "AddFriendByUserID"))
        {
            JSONObject addFriendResponse = new JSONObject(request.text);
            if (addFriendResponse != null)
            {
                // The response must report a positive Count. The user's own data is then found
                // under a field named by the account ID in decimal.
                int count = (int)addFriendResponse.GetField("Count").n;
                if (count > 0)
                {
                    JSONObject userViewJSON = addFriendResponse.GetField(selectedUserAccountID.ToString());
                    if (userViewJSON != null)
                    {
                        // Parses a fresh object from the entry's text and edits that one, leaving
                        // the current entry's JSON as it was.
                        JSONObject newUser = new JSONObject(selectedUserEntry.userJson.ToString());
                        // If the response has no isFriend flag, a follow is taken to have
                        // succeeded (default true).
                        newUser.SetField("isFriend", JsonUtils.GetFieldBoolFromJSON(userViewJSON, "isFriend", true));
                        PushVar("SelectedLeaderboardUserEntry", newUser.ToString());
                        UIStateManager.Instance.PushCurrentSceneVar("FriendListHasChanged", true.ToString());
                    }
                    // Runs whenever Count is positive, even if the user's field was absent and
                    // nothing was pushed.
                    ForceRefresh();
                }
            }
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_follow_error", "Error following user:{0}", selectedUserEntry.userName));
            Analytics.LogAnalytic("Errors", "Type", "FollowFriendFailed");
        }
    }

    public void OnUnfollowClick()
    {
        // The waiting box stays up until RemoveFriendByUserAccountIDCallback hides it.
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_wait_update_friends", "Updating friends"), 3f);
        ClientRequests.Instance.RemoveFriendByUserAccountID(RemoveFriendByUserAccountIDCallback, selectedUserAccountID);
    }

    public void RemoveFriendByUserAccountIDCallback(WWW request, float timer)
    {
        ModeManager.Instance.HideWaitingBox();
        if (!ClientRequests.DidRequestError(request, timer, "RemoveFriendByUserID"))
        {
            JSONObject removeFriendResponse = new JSONObject(request.text);
            if (removeFriendResponse != null)
            {
                // Mirrors the follow callback. A positive Count is required before the user's
                // field is read.
                int count = (int)removeFriendResponse.GetField("Count").n;
                if (count > 0)
                {
                    JSONObject userViewJSON = removeFriendResponse.GetField(selectedUserAccountID.ToString());
                    if (userViewJSON != null)
                    {
                        JSONObject newUser = new JSONObject(selectedUserEntry.userJson.ToString());
                        // If the flag is absent, unfollowing defaults it to false, the opposite of
                        // the follow callback's default.
                        newUser.SetField("isFriend", JsonUtils.GetFieldBoolFromJSON(userViewJSON, "isFriend", false));
                        PushVar("SelectedLeaderboardUserEntry", newUser.ToString());
                        UIStateManager.Instance.PushCurrentSceneVar("FriendListHasChanged", true.ToString());
                    }
                    ForceRefresh();
                }
            }
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_unfollow_error", "Error unfollowing user:{0}", selectedUserEntry.userName));
            Analytics.LogAnalytic("Errors", "Type", "UnfollowFriendFailed");
        }
    }
}
