/*
 * Shows a popup about a mail reporting that a challenger beat the player's score, and lets the
 * player start a rematch. UpdateDisplay reads the mail message ID from the scene's UI state,
 * caches the challenger and level fields from the mail's JSON body, then fills the icons, mission
 * name, availability state, scores and sent date. OnClickRetaliate checks availability again,
 * stores the opponent and level on AccountManager and requests replay data. ReplayDataCallback
 * writes the ghost file, sets the challenger stats and challenge mode, and pushes the next window.
 * The popup closes itself whenever a level starts loading.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System;

public class RetaliatePopup : BaseWindow {

    public Text bodyText;
    public Text missionText;
    public Button retaliateButton;

    public RectTransform expiredGroup;
    public Text expiredText;

    public Text myScoreText;
    public Text challegerNameText;
    public Text challegerScoreText;
    public RectTransform dateTimeGroup;
    public Text timeText;
    public Text dateText;

    public RectTransform myCharIconFrame;
    public RectTransform challengerCharIconFrame;
    /// <summary>
    /// Icon instances are created on the first UpdateDisplay that has data for them, then reused;
    /// later calls only re-initialise or hide them.
    /// </summary>
    protected CharacterIcon myCharIconInst = null;
    protected CharacterIcon challengerCharIconInst = null;

    public RectTransform myLootIconFrame;
    public RectTransform challengerLootIconFrame;
    protected LootIcon myLootIconInst = null;
    protected LootIcon challengerLootIconInst = null;

    /// <summary>
    /// Both persist between UpdateDisplay calls, so a call whose scene vars lack a valid message ID
    /// renders the message parsed on an earlier call.
    /// </summary>
    protected InGameMail.MailMessage mailMessage = null;
    protected JSONObject json = null;
    //mail msg data
    protected int challengerID = 0;
    protected string challengerName = null;
    protected int challengerScore = 0;
    /// <summary>
    /// -1 is the value used when the mail JSON has no challengerCharacterType field.
    /// </summary>
    protected int challengerCharacterType = -1;
    protected int challengerCharacterTier = 0;
    protected int challengerCharacterXP = 0;
    protected int challengerWeaponId = 0;
    protected int myScore = 0;
    protected string levelKey = null;
    protected string levelNameKey = null;
    protected int simType = 0;

    /// <summary>
    /// These three are reassigned only when the mail gives a non-empty levelKey, and zoneDetails
    /// only when the level is found; otherwise earlier values remain.
    /// </summary>
    protected LevelDetails levelDetails = null;
    protected LevelLoader.ZoneDetails zoneDetails = null;
    protected EventManager.DisplayEvent levelEvent = null;
    //challenge is not available reason, or -1 for not valid
    protected int notAvailableReason = -1;


    /// <summary>
    /// Removing before adding keeps exactly one subscription even when Init runs more than once on
    /// the same popup.
    /// </summary>
    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false){
        LevelLoader.OnStartLoad -= HandleOnStartLoad;
        LevelLoader.OnStartLoad += HandleOnStartLoad;
        base.Init(f, w, editorMode);
    }

    protected override void OnDestroy() {
        // Unsubscribes so the static event no longer calls into a destroyed popup.
        LevelLoader.OnStartLoad -= HandleOnStartLoad;
        base.OnDestroy();
    }

    public void HandleOnStartLoad() {
        OnClose();
    }

    /// <summary>
    /// Every UI reference is null-checked before use, so a prefab may leave any of them unassigned.
    /// </summary>
    public override void UpdateDisplay(string sceneKey) {
        Dictionary<string, string> currentVars = UIStateManager.Instance.GetCurrentUIState(sceneKey);
        //get vars from current scene
        string mailMsgID = null;
        currentVars.TryGetValue("MailDisplayMessageID", out mailMsgID);
        int msgID = 0;
        // A missing or non-numeric ID skips the lookup, leaving mailMessage and json unchanged.
        if (mailMsgID != null && Int32.TryParse(mailMsgID, out msgID)) {
            mailMessage = InGameMail.GetMessageByID(msgID);
            json = new JSONObject(mailMessage.message);
        }
        if (json != null) {
            //get json values
            challengerID = JsonUtils.GetFieldIntFromJSON(json, "challengerID", 0);
            challengerName = JsonUtils.GetFieldStringFromJSON(json, "challengerName", null);
            challengerScore = JsonUtils.GetFieldIntFromJSON(json, "challengerScore", 0);
            challengerCharacterType = JsonUtils.GetFieldIntFromJSON(json, "challengerCharacterType", -1);
            challengerCharacterTier = JsonUtils.GetFieldIntFromJSON(json, "challengerCharacterTier", 0);
            challengerCharacterXP = JsonUtils.GetFieldIntFromJSON(json, "challengerCharacterXP", 0);
            challengerWeaponId = JsonUtils.GetFieldIntFromJSON(json, "challengerWeaponId", 0);
            myScore = JsonUtils.GetFieldIntFromJSON(json, "myScore", 0);
            levelKey = JsonUtils.GetFieldStringFromJSON(json, "levelKey", null);
            simType = JsonUtils.GetFieldIntFromJSON(json, "simType", 0);

            // For every sim type but 2, icons are built from the challenger's character type and
            // weapon ID and from the local player's selected character and its equipped weapon.
            if (simType != 2) {
                //player icons
                CharacterJaltaria challengerCharType = null;
                if( CharacterManager.Instance.characters.ContainsKey(this.challengerCharacterType)) {
                    challengerCharType = CharacterManager.Instance.characters[ this.challengerCharacterType ];
                }

                // Creating an icon needs a known character, a frame to place it in and a prefab;
                // an instance made earlier is reused instead.
                if( challengerCharType != null && challengerCharIconInst == null && challengerCharIconFrame != null && ToolTipManager.Instance.characterIconPrefab != null) {
                    GameObject charIcon = (GameObject)Instantiate(ToolTipManager.Instance.characterIconPrefab);
                    challengerCharIconInst = charIcon.GetComponent<CharacterIcon>();
                }
                // An existing icon is hidden rather than destroyed when this mail has no known
                // challenger character.
                if( challengerCharIconInst != null) {
                    if( challengerCharType != null) {
                        challengerCharIconInst.gameObject.SetActive(true);
                        challengerCharIconInst.Init( challengerCharType , challengerCharIconFrame, false);
                    } else {
                        challengerCharIconInst.gameObject.SetActive(false);
                    }
                }

                CharacterJaltaria myCharType = CharacterManager.Instance.SelectedCharacter;
                if(myCharType != null && myCharIconInst == null && myCharIconFrame != null && ToolTipManager.Instance.characterIconPrefab != null) {
                    GameObject charIcon = (GameObject)Instantiate(ToolTipManager.Instance.characterIconPrefab);
                    myCharIconInst = charIcon.GetComponent<CharacterIcon>();
                }
                if(myCharIconInst != null) {
                    if(myCharType != null) {
                        myCharIconInst.gameObject.SetActive(true);
                        myCharIconInst.Init(myCharType, myCharIconFrame, false );
                    } else {
                        myCharIconInst.gameObject.SetActive(false);
                    }
                }

                //loot icons
                StatItemJaltaria challengerItem = InventoryManager.GetItemById(challengerWeaponId);
                if( challengerItem != null && challengerLootIconInst == null && challengerLootIconFrame != null && ToolTipManager.Instance.lootIconPrefab != null) {
                    GameObject lootIcon = (GameObject) Instantiate( ToolTipManager.Instance.lootIconPrefab);
                    challengerLootIconInst = lootIcon.GetComponent<LootIcon>();
                    challengerLootIconInst.Init( challengerItem.LootItem, challengerLootIconFrame, false);
                }
                if(challengerLootIconInst != null) {
                    if( challengerItem != null) {
                        challengerLootIconInst.gameObject.SetActive(true);
                        challengerLootIconInst.Init( challengerItem.LootItem, challengerLootIconFrame, false );
                    } else {
                        challengerLootIconInst.gameObject.SetActive(false);
                    }
                }

                // The player's weapon is the item in the WEAPON slot of the selected character's
                // equipped IDs.
                StatItemJaltaria myItem = InventoryManager.GetItemById( myCharType.EquippedIds[(int)EquipSlot.WEAPON] );
                if(myItem != null && myLootIconInst == null && myLootIconFrame != null && ToolTipManager.Instance.lootIconPrefab != null) {
                    GameObject lootIcon = (GameObject) Instantiate(ToolTipManager.Instance.lootIconPrefab);
                    myLootIconInst = lootIcon.GetComponent<LootIcon>();
                    myLootIconInst.Init(myItem.LootItem, myLootIconFrame, false);
                }
                if(myLootIconInst != null) {
                    if( myItem != null) {
                        myLootIconInst.gameObject.SetActive(true);
                        myLootIconInst.Init(myItem.LootItem, myLootIconFrame, false);
                    } else {
                        myLootIconInst.gameObject.SetActive(false);
                    }
                }
            }
            else {
                //virtual simulation: no icons
                if(challengerCharIconInst != null) { challengerCharIconInst.gameObject.SetActive(false); }
                if(myCharIconInst != null) { myCharIconInst.gameObject.SetActive(false); }
                if(challengerLootIconInst != null) { challengerLootIconInst.gameObject.SetActive(false); }
                if(myLootIconInst != null) { myLootIconInst.gameObject.SetActive(false); }
            }

            //get event(mission) data
            if (levelKey != null && levelKey.Length > 0) {
                // The level is looked up at MAX_DIFF; the click handler and the replay callback
                // use the same key and difficulty.
                levelDetails = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
                if (levelDetails != null) {
                    zoneDetails = LevelLoader.GetZoneDetailsFromLevel(levelDetails);
                }
                // The event is found independently of the level details, so either may be null.
                levelEvent = EventManager.GetEventForLevelkey(levelKey);
            }
        }//-- json != null

        //update display
        if (bodyText != null) {
            // The challenger name fills {0}; the second argument is the text used when no
            // localization exists.
            bodyText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("retaliate_body", "{0} has challenged and defeated your best score on:", challengerName);
        }

        if (missionText != null) {
            // The event's localized name wins, then the level's display name, else the text is
            // blanked.
            if (levelEvent != null) { missionText.text = LocalizationManager.Instance.GetLocalizedString(levelEvent.eventNameKey, levelEvent.name); }
            else if (levelDetails != null) { missionText.text = levelDetails.displayName; }
            else { missionText.text = String.Empty; }
        }

        // The mission counts as expired when its event exists but is outside its time window, or
        // when the level key gave no level details; a level with no event is judged only by
        // CheckLevelAvailability below.
        bool eventDisabled = false;
        if (levelEvent != null && !levelEvent.IsInTimeWindow()) {
            eventDisabled = true;
        } else if (levelDetails == null) {
            eventDisabled = true;
        }

        if (eventDisabled) {
            if (retaliateButton != null) { retaliateButton.gameObject.SetActive(false); }

            if (expiredGroup != null) { expiredGroup.gameObject.SetActive(true); }
            if (expiredText != null) { expiredText.text = LocalizationManager.Instance.GetLocalizedString("retaliate_mission_expired", "Mission Expired!"); }
        }
        else if (levelDetails != null) {
            int playerScore;
            bool played;
            //check allow rematch params
            notAvailableReason = LevelMeta.CheckLevelAvailability(levelDetails, out playerScore, out played, AccountManager.Instance.Arduousness);

            if (retaliateButton != null) {
                // The button is shown only for Available, and the expired group with its reason
                // text only otherwise, so exactly one of them is visible.
                retaliateButton.gameObject.SetActive(notAvailableReason == (int)LevelMeta.AvailabilityCode.Available);
            }

            if (expiredGroup != null) { expiredGroup.gameObject.SetActive(notAvailableReason != (int)LevelMeta.AvailabilityCode.Available); }

            if (expiredText != null && notAvailableReason != (int)LevelMeta.AvailabilityCode.Available) {
                expiredText.text = LevelMeta.GetNotAvailableReason(notAvailableReason, levelDetails, AccountManager.Instance.Arduousness);
            }
        }

        // Both scores come from the mail body, not from the player's current records.
        if (myScoreText != null) { myScoreText.text = LocalizationManager.Instance.FormatNumber(myScore); }
        if (challegerScoreText != null) { challegerScoreText.text = LocalizationManager.Instance.FormatNumber(challengerScore); }
        if (challegerNameText != null) { challegerNameText.text = challengerName; }

        // Any exception in this block, for example adding the offset pushing a DateTime out of its
        // valid range, hides the date, the time and their group.
        try {
            if (mailMessage != null) {
                // sentdate is treated as UTC and shifted by the offset in effect now; with an
                // offset of +2 hours, 10:00 becomes 12:00.
                DateTime localSendDate = mailMessage.sentdate + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

                //show the date and time  the mail was sent
                if (dateTimeGroup != null) { dateTimeGroup.gameObject.SetActive(true); }

                if (dateText != null) {
                    dateText.gameObject.SetActive(true);
                    dateText.text = LocalizationManager.Instance.FormatDate(localSendDate);
                }

                if (timeText != null) {
                    // For sim type 2 only the date is shown, not the time.
                    timeText.gameObject.SetActive( simType != 2);
                    timeText.text = LocalizationManager.Instance.FormatTime(localSendDate);
                }
            }
        } catch (Exception) {
            //if date and time is goofy... skip it.
            if (dateText != null) { dateText.gameObject.SetActive(false); }
            if (timeText != null) { timeText.gameObject.SetActive(false); }
            if (dateTimeGroup != null) { dateTimeGroup.gameObject.SetActive(false);  }
        }

        // The base update runs after this popup's own fields are set.
        base.UpdateDisplay(sceneKey);
    }


    /// <summary>
    /// Availability is checked again at click time rather than reusing the value from
    /// UpdateDisplay, and the replay download starts only when it is Available.
    /// </summary>
    public void OnClickRetaliate() {
        int playerScore;
        bool played;
        //get allow rematch params
        notAvailableReason = LevelMeta.CheckLevelAvailability(levelDetails, out playerScore, out played, AccountManager.Instance.Arduousness);

        if (notAvailableReason == (int)LevelMeta.AvailabilityCode.Available) {

            // The request reads the opponent ID and level key back from AccountManager; after they
            // are set, any existing challenge ghost file is deleted (File.Delete raises no error
            // when the file is absent), so a failed request leaves no ghost from an earlier
            // challenge.
            AccountManager.Instance.ChallengeOpponentID = challengerID;
            AccountManager.Instance.ChallengeLevelKey = levelKey;

            //empty out the ghost file, if any
            System.IO.File.Delete(Level.GetChallengeGhostModeFilename());

            //show waiting box
            ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard", String.Empty), 3);
            // ReplayDataCallback is wrapped in a WwwRequestArrivedOrTimedOut delegate and receives
            // the request and a timer.
            ClientRequests.Instance.GetReplayData(new ClientRequests.WwwRequestArrivedOrTimedOut(ReplayDataCallback), AccountManager.Instance.ChallengeOpponentID, AccountManager.Instance.ChallengeLevelKey, true);
        }
        else {
            if(levelKey != null) {
                // The reason is shown only when a level key exists, using level details fetched
                // again from it at MAX_DIFF.
                LevelMeta.ShowNotAvailableReason(notAvailableReason, LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF));
            }
        }
    }


    /// <summary>
    /// The waiting box is hidden first in both outcomes; on error the user sees a message box and
    /// an analytic is logged.
    /// </summary>
    void ReplayDataCallback(WWW request, float timer) {
        //hide waiting box
        ModeManager.Instance.HideWaitingBox();

        if (ClientRequests.DidRequestError(request, timer, "GetReplayData")) {
            //did something wrong, tell the user
            Debug.LogError("ERROR: GetReplayData failed, could not fetch replay data!");
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_replay_data", "Could not fetch replay data!"));
            Analytics.LogAnalytic("Errors", "Type", "GetReplayDataFailed");
        }
        else {
            // The packet is expected to carry ghostData as a base64 string and userData as an
            // object keyed by ID.
            JSONObject packet = new JSONObject(request.text);

            //extract base64 encoded replay data
            byte[] ghostData = Convert.FromBase64String( packet.GetField("ghostData").str );

            //fish for opponent id in the userData
            JSONObject userData = packet.GetField("userData");
            // The first userData key that parses as Int64 replaces the opponent ID, and its
            // entry's JSON text is saved; non-numeric keys are skipped, and with no numeric key
            // the ID taken from the mail stays.
            for (int i = 0; i < userData.keys.Count; ++i) {
                //loop through jsons elements of userData and see if we can
                //fish out the opponent id for store it
                long key = -1;
                if( Int64.TryParse( userData.keys[i], out key)) {
                    AccountManager.Instance.ChallengeOpponentID = key;
                    AccountManager.Instance.ChallengeOpponentData = userData.list[i].ToString();
                    break;
                }
            }

            //write the ghost data to file
            Stream outFile = new FileStream(Level.GetChallengeGhostModeFilename(), FileMode.Create, FileAccess.Write, FileShare.None);
            // FileMode.Create overwrites any existing ghost file; closing the writer also closes
            // the underlying stream.
            BinaryWriter bw = new BinaryWriter(outFile);
            bw.Write(ghostData);
            bw.Flush();
            bw.Close();

            //set opponent's score data
            AccountManager.Instance.ClearChallengerScoreStats();
            // Old challenger stats are cleared before the new ones are set from the packet and the
            // decoded ghost bytes.
            AccountManager.Instance.SetChallengerScoreStats(packet, ghostData);
            // Challenge mode is set before navigation, so it stays on even when the level or zone
            // lookup below fails and no window is pushed.
            AccountManager.Instance.ChallengeMode = true;

            LevelDetails level = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
            LevelLoader.ZoneDetails zone = LevelLoader.GetZoneDetailsFromLevel(level);

            //goto mission preview screen
            if (level != null && zone != null) {
                // The zone name and level key are pushed as scene vars before the window, so the
                // next window can read them.
                UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewZoneKey", zone.name);
                UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewLevelKey", levelKey);

                // Levels with selectable arduousness open DifficultySelectWindow; others go
                // straight to VSMissionPreview.
                if (level.selectableArduousness) {
					UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow");
				}
				else {
					UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "VSMissionPreview");
				}
			}
        }
    }
}
