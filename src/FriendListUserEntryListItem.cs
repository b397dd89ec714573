/*
 * Leaderboard row for one user. Init shows rank, score, name, difficulty badge and character icon,
 * and decides whether details and challenge are offered. The challenge click checks level
 * availability, records the opponent in AccountManager and requests replay data; the callback
 * stores the ghost file and challenger stats, then opens the right pre-mission window.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FriendListUserEntryListItem : ListItemBase
{
    public Text rankText;
    public Text userName;
    public Text scoreText;
    public GameObject difficultyGroup;
    public Image difficultyImage;
    public Button challengeButton;
    public Sprite hardDifficultySprite;
    public Sprite extremeDifficultySprite;

    public Button detailsButton;
    
    public RectTransform characterIconFrame;
    public GameObject   characterIconPrefab;

    public LeaderboardUserMeta userInfo;

    protected CharacterIcon characterIcon;
    /// <summary>
    /// Holds the last code from CheckLevelAvailability; -1 until a challenge is attempted.
    /// </summary>
    protected int notAvailabilityReason = -1;
    
    
    public void Init(LeaderboardUserMeta _userInfo)
    {
        userInfo = _userInfo;
        
       
        // Zero or negative rank and score show "--"; otherwise they are formatted with group
        // separators, such as 12345 shown as 12,345 in cultures that group with commas.
        rankText.text = userInfo.rank <= 0 ? "--" : userInfo.rank.ToString("N0");
        scoreText.text = userInfo.score <= 0 ? "--" : userInfo.score.ToString("N0");
        userName.text = userInfo.userName;
        // The details button is disabled on the local player's own row.
        detailsButton.interactable = userInfo.userAccountID != AccountManager.Instance.AccountID;
        LevelDetails level = LevelLoader.GetLevelDetailsByKey(userInfo.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
        
        
        
        // Challenge needs a non-relay board, a level key that resolves to a level, and a
        // non-temporary account.
        if ( userInfo.type != LeaderboardManager.LeaderboardType.RELAY && userInfo.levelKey != null && userInfo.levelKey != String.Empty && level != null && !AccountManager.Instance.TemporaryUser)
        {    
            // A lower rank number is a better place, so only users ranked above the local player
            // can be challenged; with no local challenge info, everyone eligible can.
            if(AccountManager.Instance.ChallengeLocalUserInfo == null || userInfo.rank < AccountManager.Instance.ChallengeLocalUserInfo.rank) {
                challengeButton.gameObject.SetActive(true);
            }
            else {
                challengeButton.gameObject.SetActive(false);
            }
        }
        else 
        {
            challengeButton.gameObject.SetActive(false);   
        }
        
        if (level != null && level.selectableArduousness)
        {
            difficultyGroup.SetActive(true);
            difficultyImage.gameObject.SetActive(true);

            // A negative difficulty hides the badge that was just shown; 0 uses the hard sprite, 1
            // the extreme sprite, and higher values keep whatever sprite was already set.
            if (userInfo.difficulty < 0) 
            {
                difficultyGroup.SetActive(false);
                difficultyImage.gameObject.SetActive(false);
            } 
            else if (userInfo.difficulty == 0) 
            {
                difficultyImage.sprite = hardDifficultySprite;
            } 
            else if (userInfo.difficulty == 1) 
            {
                difficultyImage.sprite = extremeDifficultySprite;
            }
        }
        else 
        {
            difficultyGroup.SetActive(false);
        }
        
        CharacterJaltaria theChar = null;
        // When the character id is unknown, the icon is left untouched.
        if (CharacterManager.Instance.characters.TryGetValue( userInfo.selectedCharID, out theChar ) )
        {
            // The icon is instantiated from the prefab once and reused when the row is
            // reinitialized.
            if( characterIcon != null ) {
                characterIcon.Init( theChar, characterIconFrame, false );
            } else if( characterIconPrefab != null ) {
                GameObject go = GameObject.Instantiate( characterIconPrefab ) as GameObject;
                characterIcon = go.GetComponent<CharacterIcon>();
                characterIcon.Init( theChar, characterIconFrame, false );
            }    
        }
    }
    
    
    public void  OnClickChallenge()
    {
        Int32 playerScore;
        bool played;
        // Availability is checked against the player's current difficulty setting, not the
        // leaderboard entry's.
        notAvailabilityReason = LevelMeta.CheckLevelAvailability(LevelLoader.GetLevelDetailsByKey(userInfo.levelKey, AccountManager.LevelDifficulty.MAX_DIFF), out playerScore, out played, AccountManager.Instance.Arduousness);
        
        if (notAvailabilityReason == (int)LevelMeta.AvailabilityCode.Available) 
        {

            // Opponent data is stored before the request because the callback and later screens
            // read the challenge id and level key from AccountManager.
            AccountManager.Instance.ChallengeOpponentData = userInfo.userJson.ToString();
            AccountManager.Instance.ChallengeOpponentID= userInfo.userAccountID;
            AccountManager.Instance.ChallengeLevelKey = userInfo.levelKey;
            
            // Any earlier ghost file is removed so a failed or empty download cannot leave a
            // previous opponent's ghost behind.
            File.Delete(Level.GetChallengeGhostModeFilename());

            ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard", string.Empty), 3.0f);
            ClientRequests.Instance.GetReplayData(ReplayDataCallback, AccountManager.Instance.ChallengeOpponentID, AccountManager.Instance.ChallengeLevelKey, false);
        }
        else if (userInfo.levelKey != null)
        {
            // Only reports the reason when a level key exists.
            LevelMeta.ShowNotAvailableReason(notAvailabilityReason, LevelLoader.GetLevelDetailsByKey(userInfo.levelKey, AccountManager.LevelDifficulty.MAX_DIFF), -1);
        }        
    }
    
    void ReplayDataCallback(WWW request, float timer)
    {
        // The waiting box is hidden first on both the error path and the success path.
        ModeManager.Instance.HideWaitingBox();
        
        JSONObject responseJson;
        if (ClientRequests.DidRequestError(request, timer, "GetReplayData")) 
        {
            responseJson = null;
            Debug.LogError("ERROR: GetReplayData failed, could not fetch replay data!");
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_replay_data", "Could not fetch replay data!"),null);
            
            Analytics.LogAnalytic("Errors", "Type", "GetReplayDataFailed");
        }
        else 
        {
            responseJson = new JSONObject(request.text);
            string ghostDataEncoded = responseJson.GetField("ghostData").str;
            // The ghost data arrives base64-encoded and is decoded to raw bytes.
            byte[] ghostdata = Convert.FromBase64String(ghostDataEncoded);
            if(ghostdata.Length > 0) {
                // FileMode.Create overwrites any existing file at that path.
                Stream fileStream = new FileStream(Level.GetChallengeGhostModeFilename(), FileMode.Create, FileAccess.Write, FileShare.None);
                BinaryWriter writer = new System.IO.BinaryWriter(fileStream);
                writer.Write(ghostdata);
                writer.Flush();
                writer.Close();
            }
            else {
                // An empty payload is passed on as null, so the stats call sees no ghost.
                ghostdata = null;
            }
            
            // Old challenger stats are cleared before the new response is applied.
            AccountManager.Instance.ClearChallengerScoreStats();
            AccountManager.Instance.SetChallengerScoreStats(responseJson, ghostdata);
            AccountManager.Instance.ChallengeMode = true;
            
            LevelDetails levelDetail = LevelLoader.GetLevelDetailsByKey(userInfo.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
            LevelLoader.ZoneDetails zone = LevelLoader.GetZoneDetailsFromLevel(levelDetail);
            
            // Without a resolvable level and zone, no window is opened.
            if (levelDetail != null && zone != null) 
            {
                // The preview windows read these scene variables to know which zone and level to
                // show.
                UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewZoneKey", zone.name);
                UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewLevelKey", userInfo.levelKey);

                // Levels with selectable difficulty go through difficulty selection first.
                if (levelDetail.selectableArduousness) {
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow"); 
                } else if (AccountManager.Instance.ChallengeMode == false) {
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "MissionPreview");                
                } else {
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "VSMissionPreview");
                }
            }
            
      
        }   
    }

    public void OnClickSelect()
    {
        // Forwards to the base list item's selection handling.
        Selected();
    }
}
