/*
 * Shows a preview of one mission before play. It reads the zone and level keys from the scene's UI
 * state, fills in the titles, difficulty, best score, goal stars, goal targets, loot and bot
 * lists, and requests the player's leaderboard rank. UpdateDisplay drives this through FetchData,
 * LoadLevelAndOpen and SetInfo. These share the zone, level and levelStatus fields, and SetInfo
 * relies on LoadLevelAndOpen having set them. Each frame, Update refreshes the go button, stock
 * count and restock timer from levelStatus. The go, restock and challenge handlers start the
 * level, buy more stock through a purchase confirmation, or open the leaderboard.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
public class MissionPreviewPanelUI : BaseWindow
{
	public Text missionsPlayedText;
	
	public Text zoneTitleText;
	public Text missionTitleNumberText;
	public Text missionTitleText;
	public Text missionLevelText;
	public GameObject missionLevelNonCampaign;
	public Image difficultyImage;
	public Sprite[] difficultySprites;
    public Text difficultyDescription;
    public string[] difficultyDescriptionKeys;

    public Text playerCompleteTitleText;
	public Text playerCompleteText;
	public Text playerComboText;
	public Text playerBotsText;
	public Text playerTimeText;
    public Image[] goalStarImages;
    public Sprite goalStarUnlockedSprite;
    public Sprite goalStarLockedSprite;
	public Text goalCheckpointsText;
	public Text goalComboText;
	public Text goalBotsText;
	public Text goalTimeText;
	public Graphic fuelCostParent;
	public Text fuelCostText;
	public Text charNameText;
	public Text charLevelText;
	public Text bestScoreText;
    public Text playerRank;
	
	public CharacterList characterList;
	
	/// <summary>
	/// zone, level and levelStatus are cleared in Init and OnDestroy and filled by FetchData and
	/// LoadLevelAndOpen; the other methods read them.
	/// </summary>
	protected LevelLoader.ZoneDetails zone;
	protected LevelDetails level;
	protected Level.LevelStatus levelStatus;
	
	public LootPreviewList lootScroll;
	public BotPreviewList botScroll;

	public float cameraVerticalOffset = 0.0f;
	public float cameraLateralOffset = 0.0f;

    public Image animatedStaminaHeartImage;
    public Button goButton;
    public Image goButtonDifficultyWarning;
    public RectTransform staminaIndicator;
    public Button challengeButton;
    public MenuUIBase leaderboardMenu;

    public Text stockCountText;
    public Text restockTimerText;

    public float cameraZoomDistance = 0.1f;
    public float cameraZoomTime = 0.5f;

    public GameObject timerAndStockPanel;
    public Button restockButton;
    public MenuUIBase notEnoughStaminaMenu;

    protected string levelName;

    public GameObject[] hideOnInterstitials;

    /// <summary>
    /// Set while a restock prompt or its server call is pending, so repeated taps on the restock
    /// button start only one purchase; BuyMissionStockFinished and BuyMissionStockCanceled clear
    /// it.
    /// </summary>
    protected bool isWaitingForRestockResponse = false;

	public override void Init (BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		lootScroll.Init();
		botScroll.Init();
		characterList.Init();
		// Removing the handler before adding it keeps a single subscription if Init runs more than
		// once on the same panel.
		characterList.OnSelected -= HandleCharacterSelected;
		characterList.OnSelected += HandleCharacterSelected;
		zone = null;
		level = null;
		levelStatus = null;

		base.Init(f, w, editorMode);
	}
	
	protected override void OnDestroy()
	{
		characterList.OnSelected -= HandleCharacterSelected;
		base.OnDestroy();
		zone = null;
		level = null;
		levelStatus = null;
	}
	
	public void HandleCharacterSelected(ListItemBase selectedItem)
	{
		CharacterListItem item = selectedItem as CharacterListItem;
		if (item != null)
		{
			OpenOther("GenericCharacterSelectPopup");
		}
	}
	
	/// <summary>
	/// When a key is missing from the UI state, or there is no state at all, the matching field
	/// keeps its current value. The level is always looked up at MAX_DIFF.
	/// </summary>
	protected void FetchData(string sceneKey)
	{
		var uiState = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		if (uiState != null)
		{
			var zoneKey = string.Empty;
			if (uiState.TryGetValue("MissionPreviewZoneKey", out zoneKey))
				zone = LevelLoader.GetZoneDetails(zoneKey);
			var levelKey = string.Empty;
			if (uiState.TryGetValue("MissionPreviewLevelKey", out levelKey))
				level = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
		}
	}
	
	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);
		
		// The character list holds only the selected character, keyed by its meta id; selecting it
		// opens the generic character select popup.
		var data = new Dictionary<int,CharacterJaltaria>();
		data[CharacterManager.Instance.SelectedCharacter.Meta.id] = CharacterManager.Instance.SelectedCharacter;
		if (playerRank != null)
		{
            // Reset before the rank request so a rank from an earlier level does not stay on
            // screen when the new request fails or returns no rank.
            playerRank.text = "--";
		}
		characterList.UpdateList(data);
		
		LoadLevelAndOpen(level);
		DoUpdateRank(level);

		base.UpdateDisplay(sceneKey);
	}

    public void DoUpdateRank(LevelDetails lvl)
    {
        if (lvl != null)
        {
            // UpdateRank hides the waiting box again. It is reached on both success and failure
            // through RankRequestCallback.
            ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard"), 3f);
            ClientRequests.Instance.GetUserLevelRank(RankRequestCallback, lvl.key);
        }
    }

    protected virtual void RankRequestCallback(WWW request, float timer)
    {
        JSONObject rankJSONObject = null;
        // A failed request is passed on as null, so UpdateRank still hides the waiting box and
        // leaves the rank text unchanged.
        if (ClientRequests.DidRequestError(request, timer, "GetUserLevelRank"))
        {
            rankJSONObject = null;
        }
        else
        {
            rankJSONObject = new JSONObject(request.text);
        }
        UpdateRank(rankJSONObject);
    }
	
    public void UpdateRank(JSONObject rankInfo)
    {
        ModeManager.Instance.HideWaitingBox();
        if (rankInfo != null)
        {
            // A missing UserRank field gives -1, and only ranks above zero are written, formatted
            // with group separators in the current culture, for example 12345 becomes "12,345".
            int userRank = JsonUtils.GetFieldIntFromJSON(rankInfo, "UserRank", -1);
            if (playerRank != null && userRank > 0)
            {
                playerRank.text = userRank.ToString("N0");
            }
        }
    }


    public void HideInterstitialStuff(LevelDetails theLevel)
    {
        if (hideOnInterstitials != null)
        foreach (var go in hideOnInterstitials)
        {
            // Each object stays visible unless the level is both unscored and not replayable; in
            // that case all of them are hidden.
            go.SetActive(!(!theLevel.isScored && !theLevel.replayable));
        }
    }

    public void LoadLevelAndOpen(LevelDetails _level)
    {        
        level = _level;
        
        // A null level leaves every field of the panel as it was and skips SetInfo.
        if (level == null)
            return;

        levelStatus = AccountManager.Instance.GetLevelStatusForLevel(level.key);
        zoneTitleText.text = zone.name.ToUpper();
        // A name such as "M3: Bridge" splits into "M3: " and " Bridge". Any piece after a second
        // colon is dropped, and a name without a colon is shown whole.
        string[] splitDisplayName = level.displayName.Split(':');
        if (splitDisplayName.Length >= 2)
        {
            missionTitleNumberText.text = splitDisplayName[0] + ": ";
            missionTitleText.text = splitDisplayName[1];
        }
        else
        {
            missionTitleNumberText.text = string.Empty;
            missionTitleText.text = level.displayName;
        }
        // Levels with selectable difficulty show the difficulty image and description for the
        // account's UIArduousnessIndex; other levels show the bot level text instead.
        missionLevelNonCampaign.SetActive(level.selectableArduousness);
        missionLevelText.gameObject.SetActive(!level.selectableArduousness);

        if (level.selectableArduousness)
        {
            // If the index falls outside either array, that image or description is left as it
            // was; a null sprite hides the image.
            if (AccountManager.Instance.UIArduousnessIndex < difficultySprites.Length && AccountManager.Instance.UIArduousnessIndex >= 0)
            {
                Sprite spriteToUse = difficultySprites[AccountManager.Instance.UIArduousnessIndex];
                if (spriteToUse != null)
                {
                    difficultyImage.gameObject.SetActive(true);
                    difficultyImage.sprite = spriteToUse;
                }
                else
                    difficultyImage.gameObject.SetActive(false);
            }
            if (AccountManager.Instance.UIArduousnessIndex < difficultyDescriptionKeys.Length && AccountManager.Instance.UIArduousnessIndex >= 0)
            {
                string descKeyToUse = difficultyDescriptionKeys[AccountManager.Instance.UIArduousnessIndex];
                difficultyDescription.text = LocalizationManager.Instance.GetLocalizedString(descKeyToUse, AccountManager.Instance.UIArduousnessIndex.ToString());
            }
        }
        else
        {
            missionLevelText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("mission_level", string.Empty, level.effectiveBotLevel.ToString());
        }
        charNameText.text = CharacterManager.Instance.SelectedCharacter.Meta.characterName;
        charLevelText.text = LocalizationManager.Instance.GetLocalizedString("level", "Level") + " " + CharacterManager.Instance.SelectedCharacter.Level;
        
        bestScoreText.text = "--";
        int score = AccountManager.Instance.GetScoreForLevel(level.key);
        
        if (score > 0)
        {
            bestScoreText.text = score.ToString("N0");
        }
        
        // These are defaults before the stats are read: a non-endless level reads "No", and an
        // endless one reads 0 of 1 checkpoint. The star block below may overwrite the player
        // value.
        if (level.isEndless == false)
        {
            playerCompleteTitleText.text = LocalizationManager.Instance.GetLocalizedString("prompt_complete", "Complete:");
            goalCheckpointsText.text = string.Empty;
            playerCompleteText.text = LocalizationManager.Instance.GetLocalizedString("auto_key_no", "No");
        }
        else
        {
            playerCompleteTitleText.text = LocalizationManager.Instance.GetLocalizedString("prompt_checkpoints", "Checkpoints:");
            goalCheckpointsText.text = "1";
            playerCompleteText.text = "0";
        }


        // Only a scored status can unlock stars. Star 0 needs no revives, a non-negative score
        // and, for endless levels, at least one checkpoint. Star 2 is the bot goal and star 1 is
        // the time goal.
        Level.ScoredLevelStatus score0 = levelStatus == null ? null : levelStatus as Level.ScoredLevelStatus;
        bool isComplete;
        if (score0 != null)
        {
            isComplete = score0.reviveCount <= 0 && levelStatus.score >= 0 && (!level.isEndless || score0.checkpointCount >= 1);
            goalStarImages[0].sprite = isComplete ? goalStarUnlockedSprite : goalStarLockedSprite;
            if (isComplete)
            {
                if (!level.isEndless)
                {
                    playerCompleteText.text = LocalizationManager.Instance.GetLocalizedString("auto_key_yes", "Yes");
                }
                else
                {
                    playerCompleteText.text = score0.checkpointCount.ToString();
                }
            }

            bool bossBotsRequirementMet = false;
            if (level.isEndless)
            {
                bossBotsRequirementMet = (score0.botSpawnCount >= 0) && (score0.botsKilled >= level.starBotKillPercent);
            }
            else
            {
                // Non-endless levels compare a rounded-up kill percentage: 7 of 9 bots gives
                // ceil(77.8) = 78, and a spawn count of 0 divides by 1. Endless levels compare the
                // raw kill count.
                bossBotsRequirementMet = (score0.botSpawnCount >= 0) && (Mathf.Ceil(((float)score0.botsKilled / Mathf.Max(score0.botSpawnCount, 1)) * 100.0f) >= level.starBotKillPercent);
            }
            goalStarImages[2].sprite = bossBotsRequirementMet ? goalStarUnlockedSprite : goalStarLockedSprite;
            // For non-endless levels the stored time must be above zero and no more than the
            // requirement; for endless levels it must be at least the requirement.
            bool timeRemainingRequirementMet = (!level.isEndless && score0.timeRemainingOrElapsed > 0f && score0.timeRemainingOrElapsed <= level.starTimeRequirement) ||
                                                    (level.isEndless && score0.timeRemainingOrElapsed >= level.starTimeRequirement);
            goalStarImages[1].sprite = timeRemainingRequirementMet ? goalStarUnlockedSprite : goalStarLockedSprite;
        }
        else
        {
            goalStarImages[0].sprite = goalStarLockedSprite;
            goalStarImages[1].sprite = goalStarLockedSprite;
            goalStarImages[2].sprite = goalStarLockedSprite;
        }

        SetInfo();
    }

    /// <summary>
    /// Greys the button's normal tint when the level is not available. It does not change
    /// interactable, which SetInfo and Update set.
    /// </summary>
    protected void UpdateGoButtonColor()
    {
        ColorBlock cb = goButton.colors;
        if (CanPlayLevel())
        {
            cb.normalColor = Color.white;
        }
        else
        {
            cb.normalColor = Color.grey;
        }
        goButton.colors = cb;
    }

    private void SetInfo()
    {
        // The stock and timer fields are reset to placeholders here; Update fills them every frame
        // once a level is set.
        timerAndStockPanel.SetActive(false);
        stockCountText.text = "--/--";
        restockTimerText.text = "--:--:--";
        if (level == null)
        {
            goalComboText.text = "--";
            goalBotsText.text = "--";
            goalTimeText.text = "--";
            playerComboText.text = "--";
            playerBotsText.text = "--";
            playerTimeText.text = "--";
            missionsPlayedText.text = string.Empty;
        }
        else
        {
            HideInterstitialStuff(level);
            UpdateGoButtonColor();
            goButton.interactable = true;

            // The combo goal is a fixed 30 for every level. The bot goal gets a percent sign only
            // on non-endless levels, and a time goal of 125 seconds shows as "02:05".
            goalComboText.text = "30";
            string botKillRequirementStr = level.starBotKillPercent.ToString();
            if (level.isEndless == false)
            {
                botKillRequirementStr += "%";
            }
            goalBotsText.text = botKillRequirementStr;
            goalTimeText.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(level.starTimeRequirement / 60.0f), (int)level.starTimeRequirement % 60);

            // The fuel cost badge appears only when the level costs stamina.
            if (level.staminaCost > 0)
            {
                fuelCostParent.gameObject.SetActive(true);
                fuelCostText.text = level.staminaCost.ToString();
            }
            else
            {
                fuelCostParent.gameObject.SetActive(false);
            }

            if (level.replayable && level.isScored)
            {
                challengeButton.gameObject.SetActive(true);
            }
            else
            {
                challengeButton.gameObject.SetActive(false);
            }

            if (level.isEndless == false)
            {
                goalCheckpointsText.text = string.Empty;
            }
            else
            {
                goalCheckpointsText.text = "1";
            }

            // Player stats, loot and bots need account data, so they are filled only once the
            // account manager reports that it is loaded.
            if (AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
            {
                StartCoroutine(UpdateScoreStats(level.key));
                UpdateLootPanel(level);
                UpdateBotPanel(level);
            }

            // The timer and stock panel appears only for replayable levels that have a restock or
            // play delay.
            if (level.replayable)
            {
                if (level.restockDelay.TotalSeconds > 0 || level.playDelay.TotalSeconds > 0)
                {
                    timerAndStockPanel.SetActive(true);
                }
            }
        }
    }

    public override void OnWindowActivate()
    {
        base.OnWindowActivate();
        if (level != null)
        {

            // The mission preview tutorial is offered only when the level can be played right now;
            // start-of-mission mail alerts are checked only outside tutorials.
            if (CanPlayLevel())
            {
                TutorialManager.ShowTutorialIfNeeded(TutorialId.MissionPreview, this);
            }
        }
        if (!TutorialManager.IsInTutorial() && level != null)
        {
            InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.START_OF_MISSION, level.key);
        }
        
    }

    /// <summary>
    /// Runs every frame. With a known status, GetLevelStatusInfo decides whether the go button is
    /// interactable and gives the restock time. While that time is in the future, the countdown and
    /// restock button show and the go button is hidden. Without a status, the level is treated as
    /// fully stocked and ready.
    /// </summary>
    private void Update()
    {
        if (levelStatus != null && level != null && goButton != null)
        {
            UpdateGoButtonColor();
            DateTime restockTime;
            goButton.interactable = levelStatus.GetLevelStatusInfo(level, out restockTime);
            stockCountText.text = levelStatus.inStockCount + "/" + level.restockCount;

            DateTime now = AccountManager.Instance.UTCNowWithOffset();
            if (restockTime > now)
            {
                restockTimerText.text = StringUtils.ToTimeString(restockTime - AccountManager.Instance.UTCNowWithOffset());
            }
            else
            {
                restockTimerText.text = LocalizationManager.Instance.GetLocalizedString("ready", "Ready!");
            }

            if (restockButton != null)
            {
                restockButton.gameObject.SetActive(restockTime > now);
            }

            if (goButton != null)
            {
                goButton.gameObject.SetActive(restockTime <= now);
            }

        }
        if (levelStatus == null && level != null)
        {
            UpdateGoButtonColor();
            stockCountText.text = level.restockCount + "/" + level.restockCount;
            restockTimerText.text = LocalizationManager.Instance.GetLocalizedString("ready", "Ready!"); 
        }
    }

    /// <summary>
    /// Waits until the end of the frame before reading the scored status. The local levelStatus
    /// hides the field of the same name, and level is read after the wait.
    /// </summary>
    private IEnumerator UpdateScoreStats(string lvlKey)
    {
        yield return new WaitForEndOfFrame();
        var levelStatus = AccountManager.Instance.GetScoredLevelStatusForLevel(lvlKey);
        if (levelStatus != null)
        {
            playerComboText.text = levelStatus.maxComboCount.ToString();
            string botKillPercentStr = string.Empty;
            if (level.isEndless == false)
            {
                float botKillPercent = Mathf.Ceil(((float)levelStatus.botsKilled / Mathf.Max(levelStatus.botSpawnCount, 1)) * 100.0f);
                botKillPercentStr = botKillPercent.ToString() + "%";
            }
            else
            {
                botKillPercentStr = levelStatus.botsKilled.ToString();
            }
            playerBotsText.text = botKillPercentStr;
            // For 83.456 seconds: time is 83, mins is 1 and secs is 23.456, shown as "01:23.46".
            int time = Mathf.FloorToInt(levelStatus.timeRemainingOrElapsed);
            int mins = time / 60;
            float secs = levelStatus.timeRemainingOrElapsed - mins * 60.0f;
            playerTimeText.text = string.Format("{0:00}:{1:00.00}", mins, secs);

            if (level.playDelay.TotalSeconds > 0 || level.restockDelay.TotalSeconds > 0)
            {
                // The played count is the restock count minus the stock on hand, so 5 and 3 give 2
                // of 5.
                missionsPlayedText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("missions_played_limit"
                                                                , string.Empty
                                                                , (level.restockCount - levelStatus.inStockCount), level.restockCount);
            }
            else
            {
                missionsPlayedText.text = string.Empty;
            }
        }
        else
        {
            playerComboText.text = "--";
            playerBotsText.text = "--";
            playerTimeText.text = "--";
            missionsPlayedText.text = string.Empty;
        }
        yield return null;
    }

    private void UpdateLootPanel(LevelDetails lvlD)
    {
        List<LootTable.LootResultStats> lootItems = new List<LootTable.LootResultStats>();
        var stats = new Dictionary<int,LootTable.LootResultStats>();
        // Only stats whose item id resolves in the inventory and that are marked as key loot are
        // listed; with no stats the list is emptied.
        if (lvlD.effectiveLootTubeStats != null)
        {
            stats = lvlD.effectiveLootTubeStats;
        }
        if (stats != null)
        {
            foreach (LootTable.LootResultStats lootResultStat in stats.Values)
            {
                StatItemJaltaria item = InventoryManager.GetItemById(lootResultStat.itemId);
                if (item != null && lootResultStat.isKeyLoot == true)
                {
                    lootItems.Add(lootResultStat);
                }
            }
        }

        lootScroll.UpdateList(lootItems);
    }

    private void UpdateBotPanel(LevelDetails lvlD)
    {
        botScroll.UpdateList(lvlD.botStats, lvlD.effectiveBotLevel, lvlD);
        if (goButtonDifficultyWarning != null)
        {
            // The same hasDeadlyBots flag makes HandleGoClick ask for confirmation before
            // DoGoClick runs.
            goButtonDifficultyWarning.gameObject.SetActive(botScroll.hasDeadlyBots);
        }
    }

    public void HandleGoClick()
    {
        if (botScroll.hasDeadlyBots)
        {
            // Answering yes runs DoGoClick; the no choice is passed as null.
            MenuUIManager.Instance.ShowYesNoBox(LocalizationManager.Instance.GetLocalizedString("msg_deadly_bots_confirm", "This level contains deadly bots, are you sure you want to play it?"), DoGoClick, null);
        }
        else
        {
            DoGoClick();
        }
    }

    public void HandleRestockClick()
    {
        if (!isWaitingForRestockResponse)
        {
            if (restockButton != null)
            {
                restockButton.enabled = false;
            }
            isWaitingForRestockResponse = true;
            if (PurchaseConfirmationUI.Instance != null)
            {
                // The cost is computed from restockBuyCount, which the prompt's third line reports
                // as the number of times the level has been restocked.
                int purchaseCost = level.GetRestockCost(levelStatus.restockBuyCount);
                string title = LocalizationManager.Instance.GetLocalizedString("msg_restock_level_header", "Restock Level?");
                var message = string.Format(LocalizationManager.Instance.GetLocalizedString("msg_restock_level_body", "Would you like to pay {0} gems to restock this level?"), purchaseCost);
                var body3 = string.Format(LocalizationManager.Instance.GetLocalizedString("msg_restock_level_count", "You have restocked this level {0} times."), levelStatus.restockBuyCount);
                PurchaseConfirmationUI.Instance.Display(title, message, body3, level.GetRestockCost(levelStatus.restockBuyCount), BuyMissionStockStarted, BuyMissionStockFinished, BuyMissionStockCanceled);
            }
        }
    }

    public void BuyMissionStockStarted(ClientRequests.WwwRequestArrivedOrTimedOut serverCallback)
    {
        // Sends the stock purchase for this zone name and level key, using the callback that the
        // confirmation UI supplies.
        ClientRequests.Instance.BuyMissionStock(zone.name, level.key, serverCallback);
    }

    public void BuyMissionStockFinished(WWW request, float timer)
    {
        isWaitingForRestockResponse = false;
        if (restockButton != null)
        {
            restockButton.enabled = true;
        }

        // On failure, a cost above the player's premium balance is reported as not enough gems and
        // logged as an analytics error; any other failure gets a generic message. Either way the
        // restock button is shown again.
        if (ClientRequests.DidRequestError(request, timer, "BuyMissionStock"))
        {
            int purchaseCost = level.GetRestockCost(levelStatus.restockBuyCount);
            if (purchaseCost > AccountManager.Instance.PremiumMoney)
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_restock_level_gems", "Not enough gems to restock this level."), null, true);
                Analytics.LogAnalytic("Errors", "Type", "InsufficientGemsFailed");
            }
            else
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_restock_level", "Failed to restock the level."), null, false);

            }
            if (restockButton != null)
            {
                restockButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if (restockButton != null)
            {
                restockButton.gameObject.SetActive(false);
            }
            
            // On success the account is reloaded from the response and levelStatus is fetched
            // again, so the next Update shows the new stock and timer.
            AccountManager.Instance.FromJSON(new JSONObject(request.text));
            levelStatus = AccountManager.Instance.GetLevelStatusForLevel(level.key);
        }
    }

    public void BuyMissionStockCanceled()
    {
        isWaitingForRestockResponse = false;
        if (restockButton != null)
        {
            restockButton.enabled = true;
        }
    }

    public void HandleCancelClick()
    {
        OnClose();
    }

    public void HandleChallengeClick()
    {
        // The leaderboard type follows the level's event: endless events use ENDLESS, campaign map
        // events use DAILY_CHALLENGE, and anything else, including no event, uses CAMPAIGN. These
        // values are pushed as scene variables before the Leaderboard window opens.
        AccountManager.Instance.ChallengeLevelKey = level.key;
        EventManager.DisplayEvent currentEvent = EventManager.GetEventForLevelkey(level.key);
        if (currentEvent != null && currentEvent.eventType == EventManager.EventMode.ENDLESS)
        {
            UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardType", LeaderboardManager.LeaderboardType.ENDLESS.ToString());
        }
        else if (currentEvent != null && currentEvent.eventType == EventManager.EventMode.CAMPAIGN_MAP)
        {
            UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardType", LeaderboardManager.LeaderboardType.DAILY_CHALLENGE.ToString());
        }
        else
        {
            UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardType", LeaderboardManager.LeaderboardType.CAMPAIGN.ToString());
        }
        UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardEventName", (currentEvent == null ? string.Empty : currentEvent.name));
        UIStateManager.Instance.PushCurrentSceneVar("SelectedLeaderboardLevelKey", level.key);


        OpenOther("Leaderboard");
    }

    /// <summary>
    /// Status Available from the availability check means the level can be played.
    /// </summary>
    protected bool CanPlayLevel()
    {
        // The score and played outputs are ignored; only the status code at the account's current
        // Arduousness matters. The result drives the go button tint and the tutorial check.
        int playerScore;
        bool played;
        int status = LevelMeta.CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
        if (status == (int)LevelMeta.AvailabilityCode.Available)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    protected void DoGoClick()
    {
        if (level != null)
        {
            int playerScore;
            bool played;
            // Availability is checked again at click time. Available closes this window and loads
            // the level with a zone derived from it. NotEnoughStamina opens the stamina menu when
            // one is set. Any other code is explained by ShowNotAvailableReason.
            int status = LevelMeta.CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
            if (status == (int)LevelMeta.AvailabilityCode.Available)
            {
                OnClose();
                zone = LevelLoader.GetZoneDetailsFromLevel(level);
                LevelLoader.LoadLevel(zone, level, CharacterManager.Instance.SelectedCharacter);
            }
            else if (status == (int)LevelMeta.AvailabilityCode.NotEnoughStamina && notEnoughStaminaMenu != null)
            {
                OnClose();
                notEnoughStaminaMenu.Open();
            }
            else
            {
                LevelMeta.ShowNotAvailableReason(status, level, AccountManager.Instance.Arduousness);
            }
        }
    }
    
    public override void OnWindowShown()
    {
        base.OnWindowShown();
        ForceRefresh();
    }
}
