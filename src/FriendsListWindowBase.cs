using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The script for a window that displays a scrolling list of a player's friends and their scores. Not to be confused with the FriendsPopup script,
/// which is the script for a popup that lets you add/remove friends.
/// </summary>
public class FriendsListWindowBase : BaseWindow
{	
	/// <summary>
	/// The list component is wired to HandleFriendListUserEntrySelected in Init and unhooked in
	/// OnDestroy.
	/// </summary>
	public FriendsList friendsList;	// Reference to the list object

	protected static int numLeaderboardEntriesToFetch = 20;	// Hardcoded number of entries we want to retrieve; modify accordingly

	protected string levelKey;					// Keeps track of the leaderboard's currently selected level
	protected LevelDetails levelDetails;        // Details of the current level
	protected LeaderboardManager.LeaderboardType leaderboardType = LeaderboardManager.LeaderboardType.INVALID;	// Keeps track of the leaderboard's currently selected type;
	protected EventManager.DisplayEvent leaderboardEvent;	// Keeps track of which event (if any) this leaderboard is referencing
	protected int userRank = -1;                // Keeps track of the user's rank on the current leaderboard
	protected int leaderboardEntryCount = -1;	// Keeps track of the maximum amount of entries the current leaderboard could hold
	protected bool userCenterList = true;       // Indicates whether we want the list to be centered on the current user or be a static chunk of top-rank users

    protected bool hasRewards;                  // Indicates whether or not there are rewards for a winning placement

    protected string lastRequest;               // Indicates which request was last made, needed for proper error msg
    protected bool friendOnlyMode;              // Indicates whether we want to only show give friends or everyone
	
	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		// The rewards table is loaded only when it is not already present, so repeated Init calls
		// skip the load.
		if (!StaticDataManager.IsDataLoaded("JALTARIALeaderboardRewardsDB")) 
		{
			LeaderboardManager.LoadLeaderboardRewardData();
		}
		
		friendsList.Init();
		// Removing before adding keeps a single subscription if Init runs more than once on this
		// window.
		friendsList.OnSelected -= HandleFriendListUserEntrySelected;
		friendsList.OnSelected += HandleFriendListUserEntrySelected;

		base.Init(f, w, editorMode);
	}

    protected override void OnDestroy()
    {
        friendsList.OnSelected -= HandleFriendListUserEntrySelected;
        base.OnDestroy();
    }

	protected void FetchData(string sceneKey)
    {
        Dictionary<string, string> currentData = UIStateManager.Instance.GetCurrentUIState(sceneKey);	// Get the currently scoped hash map
        
        #region Obtain Level Stuff        
        // A missing entry sets levelKey to null through the out parameter.
        currentData.TryGetValue("SelectedLeaderboardLevelKey", out levelKey);
        levelDetails = null;
		if (levelKey != null && levelKey != string.Empty)
		{
            // Details are looked up at MAX_DIFF. A null result is only logged, and
            // DoUserListUpdate then skips the level branch.
            levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
            if (levelDetails == null)
            {
                Debug.LogError("FriendsListWindowBase::FetchData - Invalid level key encountered:" + levelKey);
            }
        }        
        #endregion

        #region Obtain Leaderboard Meta Stuff
        string leaderboardTypeStr = null;
        currentData.TryGetValue("SelectedLeaderboardType", out leaderboardTypeStr);
        // INVALID is passed as the fallback, so an absent or unparsable type string leaves the
        // type INVALID.
        leaderboardType = LeaderboardManager.LeaderboardType.INVALID;
        leaderboardType = StatBase.ConvertStringToEnumType<LeaderboardManager.LeaderboardType>(leaderboardTypeStr, leaderboardType);
        

        string eventName = null;
        currentData.TryGetValue("SelectedLeaderboardEventName", out eventName);
        leaderboardEvent = EventManager.GetEventByName(eventName, true);

        #endregion

        return;
    }

	public virtual void DoUserListUpdate()
    {
        // Every branch below ends in UpdateList, either through the callback or directly, and
        // UpdateList hides this box.
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard", string.Empty), 3f);

        friendsList.Clear();

        // Branch order matters. RELAY wins over a level key, and a resolved level wins over
        // GLOBAL. Anything else empties the list through UpdateList(null).
        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            // lastRequest is passed to DidRequestError in the shared callback, so it must be set
            // before the request is sent.
            lastRequest = "GetRelayLeaderboard";
            ClientRequests.Instance.GetRelayLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, userCenterList, friendOnlyMode);
        }
        else if (!string.IsNullOrEmpty(levelKey) && (levelDetails != null))
        {
            lastRequest = "GetLevelLeaderboard";
            ClientRequests.Instance.GetLevelLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, levelKey, userCenterList, friendOnlyMode);
        }
        else if (leaderboardType == LeaderboardManager.LeaderboardType.GLOBAL)
        {
            lastRequest = "GetLeaderboard";
            ClientRequests.Instance.GetLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, userCenterList, friendOnlyMode);
        }
        else
        {
            Debug.LogError("FriendsListWindowBase::DoUserListUpdate - Invalid leaderboard configuration!");
            UpdateList(null);
        }
        
        return;
    }

    /// <summary>
    /// This follows the branch order in DoUserListUpdate. A level board counts as single-mission
    /// only when it is not RELAY and the level details resolved.
    /// </summary>
    protected virtual bool SingleMissionMode()
    {
        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
            return false;
        else if (levelDetails != null)
            return true;
        else
            return false;
    }
	
	protected virtual void LeaderboardRequestCallback(WWW request, float timer)
	{
		// This function is shared by both global and level leaderboard queries, which produce meta in different forms, so be sure to differentiate between the two
		
		JSONObject jsonResponse = null;
		
		// On error the list is still updated with null, which clears it, keeps the previous
		// TotalCount and hides the waiting box.
		if (ClientRequests.DidRequestError(request, timer, lastRequest))
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_retrieve_friend_data", string.Empty));
			jsonResponse = null;
            Analytics.LogAnalytic("Errors", "Type", "GetFriendFailed");
		}
		else
		{
			jsonResponse = new JSONObject(request.text);
		}
		
		UpdateList(jsonResponse);

        // Check change name popup
        ChangeNamePopup.CheckChangeNamePopup();
	}

    /// <summary>
    /// Handles the update and request of list data.
    /// </summary>
    /// <param name="friendsInfo">User data to be displayed in the list.</param>
    /// <param name="compareFunc">Lambda/anon function to do a custom sort of the list.</param>
    public virtual void UpdateList(JSONObject friendsInfo, System.Collections.Generic.IComparer<LeaderboardUserMeta> compareFunc = null)
    {
        // This is cleared first so that it holds the local user only when they appear in this
        // response.
        AccountManager.Instance.ChallengeLocalUserInfo = null;

        List<LeaderboardUserMeta> friendEntries = new List<LeaderboardUserMeta>();
		
        if (friendsInfo != null)
        {
            // Only keys that parse as a long account ID become entries. Meta fields such as
            // "Count" and "TotalCount" are skipped. For example, keys
            // {"Count","TotalCount","123","456"} give two entries.
            int count = JsonUtils.GetFieldIntFromJSON(friendsInfo, "Count", 0);

            // Parse the info into an array of user metas if count > 0
            if (count > 0)
            {
                for (int i = 0; i < friendsInfo.keys.Count; ++i)
                {
                    long currUserID = -1;
                    if (long.TryParse(friendsInfo.keys[i], out currUserID))
                    {
                        // keys and list are parallel, so list[i] is the value for keys[i].
                        JSONObject userData = friendsInfo.list[i];
                        LeaderboardUserMeta userMeta = new LeaderboardUserMeta(currUserID, userData, leaderboardType, levelKey);
                        friendEntries.Add(userMeta);
                        if (userMeta.userAccountID == AccountManager.Instance.AccountID)
                        {
                            // A separate LeaderboardUserMeta is built from the same fields rather
                            // than storing the list entry.
                            AccountManager.Instance.ChallengeLocalUserInfo = new LeaderboardUserMeta(userMeta.userAccountID, userMeta.userJson, userMeta.type, userMeta.levelKey);
                        }
                    }
                }
            }

            // This is updated only when a response exists. It becomes -1 when the field is absent.
            leaderboardEntryCount = JsonUtils.GetFieldIntFromJSON(friendsInfo, "TotalCount", -1);
        }

        friendsList.UpdateList(friendEntries, compareFunc);

        ModeManager.Instance.HideWaitingBox();
    }

    /// <summary>
    /// Handler for when you select an entry on the leaderboard.
    /// </summary>
    /// <param name="selectedItem"></param>
    public void HandleFriendListUserEntrySelected(ListItemBase selectedItem)
	{
        FriendListUserEntryListItem userEntry = selectedItem as FriendListUserEntryListItem;

		if (userEntry != null)
		{
			// Share the user entry data
            PushVar("SelectedLeaderboardUserEntry", userEntry.userInfo.userJson.ToString());

            // Share the user entry's account ID
            PushVar("SelectedLeaderboardUserID", userEntry.userInfo.userAccountID.ToString());

            if (SingleMissionMode())
            {
                // The opponent and level are recorded before the replay request.
                AccountManager.Instance.ChallengeOpponentData = userEntry.userInfo.userJson.ToString();
                AccountManager.Instance.ChallengeOpponentID = userEntry.userInfo.userAccountID;
                AccountManager.Instance.ChallengeLevelKey = levelKey;

                // Clear out the challenge replay data
                File.Delete(Level.GetChallengeGhostModeFilename());

                // First, retrieve the user's ghost data from the server, then open the ghost mode popup...
                ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard", string.Empty), 3f);
                ClientRequests.Instance.GetReplayData(PopupReplayDataCallback, userEntry.userInfo.userAccountID, levelKey);
            }
            else
            {
                // Show info about this user - provide info window
                OpenOther("LeaderboardPlayerDetailsPopup");
            }
		}
	}

    private void PopupReplayDataCallback(WWW request, float timer)
    {
        JSONObject response = null;

        ModeManager.Instance.HideWaitingBox();

        // On failure it returns before writing the file or touching ChallengeMode.
        if (ClientRequests.DidRequestError(request, timer, "GetReplayData"))
        {
            response = null;
            Debug.LogError("ERROR: GetReplayData failed, could not fetch replay data!");
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_replay_data", "Could not fetch replay data!"));
            Analytics.LogAnalytic("Errors", "Type", "GetReplayDataFailed");
            return;
        }
        else
        {
            response = new JSONObject(request.text);
        }
        
        // Save the replay data
        byte[] ghostModeData = System.Convert.FromBase64String(response.GetField("ghostData").str);
        // FileMode.Create replaces any existing file, and FileShare.None blocks other opens while
        // writing.
        using (Stream ghostFileStream = new FileStream(Level.GetChallengeGhostModeFilename(), FileMode.Create, FileAccess.Write, FileShare.None))
        {
            BinaryWriter s = new BinaryWriter(ghostFileStream);
            s.Write(ghostModeData);
            s.Flush();
            s.Close();
        }

        // Stats are cleared before the length check, so an empty replay leaves no stats from a
        // previous opponent.
        AccountManager.Instance.ClearChallengerScoreStats();
        // An empty payload still writes an empty file, but it shows the character-data error
        // instead of entering challenge mode.
        if (ghostModeData != null && ghostModeData.Length > 0)
        {
			AccountManager.Instance.SetChallengerScoreStats(response, ghostModeData);
            AccountManager.Instance.ChallengeMode = true;
            LevelDetails level = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
            LevelLoader.ZoneDetails zone = LevelLoader.GetZoneDetailsFromLevel(level);
            // If the level or zone cannot be resolved, ChallengeMode stays set but no popup opens.
            if (level != null && zone != null)
            {
                PushVar("MissionPreviewZoneKey", zone.name);
                PushVar("MissionPreviewLevelKey", levelKey);

                // Show info about this user - provide info window
                OpenOther("LeaderboardPlayerDetailsPopup");
            }
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("key_failed_fetch_character_data", "Unable to load character data."));
        }
    }
    
    public override void OnWindowShown()
    {
        string needsToRefreshVar = UIStateManager.Instance.GetCurrentSceneVar("FriendListHasChanged");
        base.OnWindowShown();
        bool needsToRefresh = false;
        // Only a string that bool.TryParse accepts, such as "true" or "false", is read. Anything
        // else means no refresh.
        if(needsToRefreshVar != null && bool.TryParse(needsToRefreshVar, out needsToRefresh))
        {
            if(needsToRefresh)
            {
                ForceRefresh();
            }
        }
    }
}
