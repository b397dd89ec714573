/*
 * Runs the results screen for a head-to-head challenge, comparing the local player's run with a
 * stored opponent result. Awake hides the object and waits for the GameManager to spawn, then
 * listens for game-state changes. When a challenge run first reaches MISSION_COMPLETE or
 * GAME_OVER, UpdateDisplay fills in both sides, shows the object and starts a chain of coroutines:
 * a delay, then the tally rows one after another, then the XP bar tick-up, and only then is the
 * Next button enabled. The fields isVictory, hasLoot, xpGained and levelUpVisible are set along
 * that chain and later decide where HandleNextClick goes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class VSMissionSummary : MonoBehaviour {

	public delegate void VSMissionSummaryUIEvent();
	/// <summary>
	/// Raised on both wins and losses, right before the screen is filled; isVictory already holds
	/// the outcome when subscribers run.
	/// </summary>
	public static event VSMissionSummaryUIEvent OnVictory;

	public Image playerIcon;
	public Image opponentIcon;
	public Text playerName;
	public Text opponentName;
	public Image playerSelectedImage;
	public Image opponentSelectedImage;

	public ScoreTallyLine botsScore;
	public ScoreTallyLine missionScore;
	public ScoreTallyLine timeScore;
	public Text playerTime;
	public Text opponentTime;

	public ScoreTallyLine scoreScore;

	public Text playerMissionFinishedText;
	public Image playerBotsStar;
	public Image playerComboStar;
	public Image playerTimeStar;
	public Image opponentBotsStar;
	public Image opponentComboStar;
	public Image opponentTimeStar;

	public Sprite hasStarSprite;
	public Sprite noStarSprite;

	public Text missionTitleNumberText;
	public Text missionTitleText;

	public Text playerLevelText;
	public Text playerTierText;
	public Text playerCharacterName;

	public Text opponentLevelText;
	public Text opponentTierText;
	public Text opponentCharacterName;

	public Image playerStatusImage;
	public Image opponentStatusImage;
	public Sprite winSprite;
	public Sprite loseSprite;
	public Sprite tieSprite;
	public Color winColor = Color.green;
	public Color loseColor = Color.red;
	public Color tieColor = Color.yellow;
	public Text playerStatusText;
	public Text opponentStatusText;

	public RectTransform playerNoDamageYes;
	public RectTransform playerNoDamageNo;
	public RectTransform opponentNoDamageYes;
	public RectTransform opponentNoDamageNo;

	public float cameraVerticalOffset;
	public float cameraLateralOffset;
	public float cameraZoomDistance = 5.0f;
	public float cameraZoomTime = 0.5f;

	/// <summary>
	/// Used as the tally step for the checkpoint and bot rows; the score row uses ten times this
	/// value.
	/// </summary>
	public int scoreIncrement = 100;

	/// <summary>
	/// A bar segment animates for max(xpGainedMinTickupTime, fraction of bar ×
	/// xpGainedFullBarTickupTime), so a 0.2 fill with the defaults lasts 0.5 s rather than 0.2 s.
	/// </summary>
	public float xpGainedMinTickupTime = 0.5f;
	public float xpGainedFullBarTickupTime = 1.0f;

	/// <summary>
	/// Holds the arguments for one ScoreTallyLine.SetScore call: player value, opponent value,
	/// step, and doTally, which is false for rows that are only shown and not counted.
	/// </summary>
	public class STallyLine
	{
		public ScoreTallyLine tallyLine;
		public string desc;
		public int pVal;
		public int oVal;
		public int iVal;
		public bool doTally;

		public STallyLine(ScoreTallyLine tl, string d, int p, int o, int i, bool dt = true)
		{
			this.tallyLine = tl;
			this.desc = d;
			this.pVal = p;
			this.oVal = o;
			this.iVal = i;
			this.doTally = dt;
		}
	}
	
	public LootSummary lootSummary;
    public LevelUpUI levelUpPanel;
    
    public Button nextButton;
    
    public Text xpGainedText;
    public Slider xpGainedSlider;
    public Text xpToNextLevel;
    public Text nextLevelLabel;
    
    public SoundCue xpBarFillLoopSound;
    public SoundCue xpBarFillCompleteSound;
    
    /// <summary>
    /// Set in OnGameStateChanged and read by UpdateDisplay, TallyLines and XPTickUp.
    /// </summary>
    protected bool isVictory = false;

    protected PlayerController playerController;
    protected bool hasLoot = false;
    /// <summary>
    /// Summed from XP loot in XPTickUp and passed to the level-up panel in HandleNextClick.
    /// </summary>
    protected int xpGained = 0;

    /// <summary>
    /// Kept so that OnDisable can stop the loop if the screen is hidden while the bar is still
    /// filling.
    /// </summary>
    protected SoundCue loopingSoundInstance;
    
    /// <summary>
    /// Set at the end of XPTickUp; HandleNextClick checks it before hasLoot, so a level-up takes
    /// priority over the loot summary.
    /// </summary>
    protected bool levelUpVisible = false;

    // for scaling animations
    public RectTransform mainPanel;

    public SoundCue youWinSound;
    public SoundCue youLoseSound;

	// Time delay
	public float DisplayDelay
	{
		// A positive override wins; otherwise endless levels pick by whether the player is dead,
		// other levels by whether the state is MISSION_COMPLETE, and with no Level the delay is 1
		// second.
		get
		{
			if (displayDelayOverride > 0)
				return displayDelayOverride;
			
			if (Level.Instance != null)
			{
                if (Level.Instance is LevelEndless)
                    return GameManager.Instance.Player.IsDead ? displayDelayEndlessFailure : displayDelayEndlessSuccess;
				return GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE ? displayDelaySuccess : displayDelayFailure;
			}
			return 1f;
		}
	}
	// Fade-in anim time delay (overrides the delays below)
	[System.NonSerialized][HideInInspector]
	public float displayDelayOverride = 0;
	public float displayDelaySuccess = 2f;
	public float displayDelayFailure = 2f;
	public float displayDelayEndlessSuccess = 2f;
	public float displayDelayEndlessFailure = 2f;

    private RawImage[] renderTextures = null;

    // Use this for initialization
    void Awake ()
	{
        // The object is deactivated straight away, but the spawn callback stays registered, so the
        // state-change handler still runs while the screen is hidden.
        GameManager.AddOnSpawnedCallback (OnGameManagerSpawned);
        this.gameObject.SetActive(false);
	}

    void Start()
    {
        // Makes sure one pooled instance of each cue exists, so that the later PlayPooledCue calls
        // have one to use.
        SoundManager.Instance.EnsureSoundCueExistsInPool(xpBarFillLoopSound, 1);
        SoundManager.Instance.EnsureSoundCueExistsInPool(xpBarFillCompleteSound, 1);
        SoundManager.Instance.EnsureSoundCueExistsInPool(youWinSound, 1);
        SoundManager.Instance.EnsureSoundCueExistsInPool(youLoseSound, 1);
    }

    protected void OnEnable()
    {
        // The returned images are kept until OnDisable hands them back.
        renderTextures = SimplePlayerPreviewWidget.WidgetEnableOldStyle(this.gameObject);
    }

    protected void OnDisable()
    {
        SimplePlayerPreviewWidget.WidgetDisableOldStyle(renderTextures);
        renderTextures = null;
        if (loopingSoundInstance != null)
        {
            loopingSoundInstance.Stop();
            loopingSoundInstance = null;
        }
    }
	
    private void OnGameManagerSpawned ()
	{
        GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
        GameManager.Instance.AddPlayerSpawnedCallback (OnPlayerSpawned);
	}
	
    private void OnPlayerSpawned (PlayerController player)
	{
		playerController = player;
	}

    private void OnGameStateChanged (GameManager.GameState oldState, GameManager.GameState newState)
	{
        // Reacts only to a transition from an unfinished state into a finished one, so a later
        // move from MISSION_COMPLETE to GAME_OVER does not fill the screen again; it also needs
        // OnPlayerSpawned to have run first.
        bool wasNotGameFinished = (oldState != GameManager.GameState.MISSION_COMPLETE) && (oldState != GameManager.GameState.GAME_OVER);
        bool isGameFinished = (newState == GameManager.GameState.MISSION_COMPLETE) || (newState == GameManager.GameState.GAME_OVER);

		if (wasNotGameFinished && isGameFinished && playerController != null)
		{
			if (AccountManager.Instance.ChallengeMode)
			{
				isVictory = newState == GameManager.GameState.MISSION_COMPLETE;

				// The activeSelf check stops a second fill while the screen is already showing.
				if (!this.gameObject.activeSelf)
				{
                    if (OnVictory != null)
                        OnVictory();
                        
                    hasLoot = LootManager.Instance.SavedLootAsStatItems.Count > 0;
                    UpdateDisplay();
				}
			}
		}
	}

	private void ClearTallys()
	{
		// Resets each row's label before new values arrive; endless levels label the first row
		// with checkpoints instead of the finished flag.
		if (LevelLoader.Level.isEndless)
			missionScore.Clear(LocalizationManager.Instance.GetLocalizedString("key_checkpoints", "Checkpoints"));
		else
			missionScore.Clear(LocalizationManager.Instance.GetLocalizedString("key_finished", "Finished"));
		scoreScore.Clear(LocalizationManager.Instance.GetLocalizedString("score", "Score"));
		botsScore.Clear(LocalizationManager.Instance.GetLocalizedString("bots", "Bots"));
	}

	private void UpdateDisplay()
	{
        if (nextButton != null)
            nextButton.interactable = false;

        ClearTallys();

		Level level = Level.Instance;

		// The player's score includes the no-damage bonus only when it was earned.
		int playerScore = level.GotNoDamageBonus () ? level.CalculateLevelScoreWithNoDamageBonus () : level.CalculateLevelScore ();

		// The display name is split on ':', so "Mission 3: Factory" gives "Mission 3: " and "
		// Factory"; only the first two parts are used, and a name with no colon falls back to the
		// level object's name.
		string[] titleSplit = LevelLoader.Level.displayName.Split(new char[]{':'});
		if (titleSplit.Length >= 2)
		{
			missionTitleNumberText.text = titleSplit[0] + ": ";
			missionTitleText.text = titleSplit[1];
		}
		else
		{
			missionTitleNumberText.text = string.Empty;
			missionTitleText.text = level.name;
		}

		playerIcon.sprite = CharacterManager.Instance.SelectedCharacter.Meta.Icon;
		// The character ID defaults to 0 when the field is absent; TryGetValue leaves the result
		// null for an unknown ID, and a replay character replaces it. When it is still null, the
		// opponent's icon, level, tier and name texts are left unchanged.
		JSONObject opponentJSON = new JSONObject (AccountManager.Instance.ChallengeOpponentData, false);
		int opponentCharacterID = JsonUtils.GetFieldIntFromJSON (opponentJSON, "selectedChar", 0);
		CharacterJaltaria opponentCharacter = null;
		CharacterManager.Instance.characters.TryGetValue (opponentCharacterID, out opponentCharacter);
        if(AccountManager.Instance.ReplayCharacter != null)
            opponentCharacter = AccountManager.Instance.ReplayCharacter;

		opponentName.text = JsonUtils.GetFieldEncodedStringFromJSON (opponentJSON, "accountName", string.Empty);
		if (opponentCharacter != null) {
			opponentIcon.sprite = opponentCharacter.Meta.Icon;
			opponentLevelText.text = "Level "+ opponentCharacter.Level;
			// Tiers are shown 1-based; the opponent line uses SelectedTier while the player line
			// uses UnlockedTier.
			opponentTierText.text = "Tier " + (opponentCharacter.SelectedTier + 1);
			opponentCharacterName.text = opponentCharacter.Meta.characterName;
		}

		playerName.text = AccountManager.Instance.AccountName;
		playerLevelText.text = "Level "+ CharacterManager.Instance.SelectedCharacter.Level;
		playerTierText.text = "Tier "+ (CharacterManager.Instance.SelectedCharacter.UnlockedTier + 1);
		playerCharacterName.text = CharacterManager.Instance.SelectedCharacter.Meta.characterName;

		if (isVictory)
		{
			playerSelectedImage.gameObject.SetActive (true);
			opponentSelectedImage.gameObject.SetActive (false);
			playerMissionFinishedText.text = LocalizationManager.Instance.GetLocalizedString("str_yes", "Yes");
		}
		else
		{
			playerSelectedImage.gameObject.SetActive (false);
			opponentSelectedImage.gameObject.SetActive (true);
			playerMissionFinishedText.text = LocalizationManager.Instance.GetLocalizedString("str_no", "No");
		}

		Level.ScoredLevelStatus opponentStatus = AccountManager.Instance.GetChallengerLevelStatus (AccountManager.Instance.ChallengeLevelKey);
		SetStar (playerComboStar, level.GotLevelCompletionStar());
		SetStar (playerBotsStar, level.GotBotKillStar());
		SetStar (playerTimeStar, level.GotTimeStar());
		SetStar (opponentComboStar, opponentStatus.GotLevelCompletionStar(LevelLoader.Level));
		SetStar (opponentBotsStar, opponentStatus.GotBotKillStar(LevelLoader.Level));
		SetStar (opponentTimeStar, opponentStatus.GotTimeStar(LevelLoader.Level));

		// A win needs both a completed mission and a higher score; a lower score or an unfinished
		// mission is a loss. A tie is left only when the mission was completed and the scores are
		// equal, for example 5000 against 5000, and it plays no sound.
		if (playerScore > opponentStatus.score && isVictory)
		{
			playerStatusImage.sprite = winSprite;
			opponentStatusImage.sprite = loseSprite;
			playerName.color = winColor;
			opponentName.color = loseColor;
            SoundManager.Instance.PlayPooledCue(youWinSound, null, Vector3.zero);
		}
		else if (playerScore < opponentStatus.score || !isVictory)
		{
			playerStatusImage.sprite = loseSprite;
			opponentStatusImage.sprite = winSprite;
			playerName.color = loseColor;
			opponentName.color = winColor;
            SoundManager.Instance.PlayPooledCue(youLoseSound, null, Vector3.zero);
		}
		else //tie
		{
			playerStatusImage.sprite = tieSprite;
			opponentStatusImage.sprite = tieSprite;
			playerName.color = tieColor;
			opponentName.color = tieColor;
		}

		List<STallyLine> tallys = new List<VSMissionSummary.STallyLine> ();

		float playerTimeVal;

		// In endless levels the player's time is the elapsed time and the checkpoint row is
		// tallied; otherwise the mission timer is used and the Finished row is shown without
		// counting.
		if (LevelLoader.Level.isEndless) {
			playerTimeVal = GameManager.Instance.TimeElapsed;
			tallys.Add (new STallyLine (this.missionScore, LocalizationManager.Instance.GetLocalizedString ("key_checkpoints", "Checkpoints"), GameManager.Instance.CheckPointsReached, opponentStatus.checkpointCount, scoreIncrement));
		}
		else {
			playerTimeVal = GameManager.Instance.MissionTimer;

			tallys.Add (new STallyLine (this.missionScore, LocalizationManager.Instance.GetLocalizedString("key_finished", "Finished"), 0, 0, 0, false));
		}

		tallys.Add (new STallyLine (this.botsScore, LocalizationManager.Instance.GetLocalizedString("bots", "Bots"), GameManager.Instance.BotsKilled, opponentStatus.botsKilled, scoreIncrement));
		// With the default scoreIncrement of 100, the score row counts in steps of 1000.
		tallys.Add (new STallyLine (this.scoreScore, LocalizationManager.Instance.GetLocalizedString("score", "Score"), playerScore, opponentStatus.score, scoreIncrement*10));

		//player time string
		int playerMinutes = Mathf.FloorToInt (playerTimeVal) / 60;
		// Splits the seconds into minutes and a remainder, so 125.5 gives 2 and 5.5, which is
		// shown as "02:05.50".
		float playerSeconds = playerTimeVal - playerMinutes*60;
		playerTime.text = string.Format("{0:00}:{1:00.00}", playerMinutes, playerSeconds);

		//opponent's time
		int opponentMinutes = Mathf.FloorToInt (opponentStatus.timeRemainingOrElapsed) / 60;
		float opponentSeconds = opponentStatus.timeRemainingOrElapsed - opponentMinutes*60;
		opponentTime.text = string.Format("{0:00}:{1:00.00}", opponentMinutes, opponentSeconds);

		//colorize time texts
		if (LevelLoader.Level.timerCountsDown)
		{
			if (MathUtils.CloseEnough (playerTimeVal, opponentStatus.timeRemainingOrElapsed, 0.01f))
			{
				playerTime.color = tieColor;
				opponentTime.color = tieColor;
			}
			else if (playerTimeVal > opponentStatus.timeRemainingOrElapsed)
			{
				playerTime.color = winColor;
				opponentTime.color = loseColor;
			}
			else if (playerTimeVal < opponentStatus.timeRemainingOrElapsed)
			{
				playerTime.color = loseColor;
				opponentTime.color = winColor;
			}
			else //tie
			{
				playerTime.color = tieColor;
				opponentTime.color = tieColor;
			}
		}
		else //time counts UP
		{
			if (playerTimeVal < opponentStatus.timeRemainingOrElapsed)
			{
				playerTime.color = winColor;
				opponentTime.color = loseColor;
			}
			else if (playerTimeVal > opponentStatus.timeRemainingOrElapsed)
			{
				playerTime.color = loseColor;
				opponentTime.color = winColor;
			}
			else //tie
			{
				playerTime.color = tieColor;
				opponentTime.color = tieColor;
			}
		}

		if (level.GotNoDamageBonus())
		{
			playerNoDamageYes.gameObject.SetActive (true);
			playerNoDamageNo.gameObject.SetActive (false);
		}
		else
		{
			playerNoDamageYes.gameObject.SetActive (false);
			playerNoDamageNo.gameObject.SetActive (true);
		}

		if (opponentStatus.noDamageBonus)
		{
			opponentNoDamageYes.gameObject.SetActive (true);
			opponentNoDamageNo.gameObject.SetActive (false);
		}
		else
		{
			opponentNoDamageYes.gameObject.SetActive (false);
			opponentNoDamageNo.gameObject.SetActive (true);
		}

        // hide the main panel to get around the animation issue
        mainPanel.gameObject.SetActive(false);

		// The object must be active before StartCoroutine, because Unity cannot start coroutines
		// on an inactive GameObject; activating it also runs OnEnable.
		this.gameObject.SetActive (true);
        StartCoroutine(ShowAndTally(tallys));
	}

    IEnumerator ShowAndTally(List<STallyLine> tallys)
    {
    	// WaitForSeconds follows Time.timeScale, unlike the XP tick-up, which uses unscaled time.
    	yield return new WaitForSeconds(DisplayDelay);

        mainPanel.gameObject.SetActive(true);

        // The tally and XP stages run in strict order; the Next button stays disabled until
        // XPTickUp finishes.
        yield return StartCoroutine(TallyAndXP (tallys));
    }

    IEnumerator TallyAndXP(List<STallyLine> tallys)
    {
        yield return StartCoroutine (TallyLines (tallys));

        yield return StartCoroutine (XPTickUp ());
    }


	protected void SetStar(Image star, bool hasStar)
	{
		if (hasStar)
			star.sprite = hasStarSprite;
		else
			star.sprite = noStarSprite;
	}

	IEnumerator TallyLines(List<STallyLine> tallys)
	{
		foreach (STallyLine tally in tallys)
		{
            // Each row's SetScore coroutine is awaited, so the rows count up one after another
            // rather than together.
            yield return StartCoroutine (tally.tallyLine.SetScore (tally.desc, tally.pVal, tally.oVal, tally.iVal, isVictory, tally.doTally));
        }
        yield return null;
	}

	public void HandleHomeClick()
	{
		LevelLoader.LoadMenu(false);
	}

	public void HandleReplayClick()
	{
		if (!LevelLoader.LoadLevel())
        {
            MenuUIManager.Instance.ShowMsgBox(LevelLoader.GetReplayErrorString());
            Analytics.LogAnalytic("Errors", "Type", "ReplayButtonFailed");
        }
	}

    public void OnGUI()
    {
        // Escape behaves like Next only when the button is active and interactable, so it cannot
        // skip the tally or the XP animation.
        if (Event.current.type == EventType.KeyDown)
        {
            if (Event.current.keyCode == KeyCode.Escape)
            {
                if (nextButton.isActiveAndEnabled && nextButton.interactable)
                {
                    HandleNextClick();
                }
            }
        }
    }

	public void HandleNextClick()
	{		
        // Disabled first to block repeated presses while the screen changes.
        nextButton.interactable = false;

        if (GameManager.Instance.CurrentGameState != GameManager.GameState.GAME_OVER)
        {
            if (levelUpVisible)
            {
                levelUpPanel.Show(xpGained);
            }
            else if (hasLoot)
            {
                // Returns early without hiding the object, because deactivating it would stop the
                // coroutine; WaitAndOpenLootSummary hides the object itself once done.
                StartCoroutine(WaitAndOpenLootSummary());
                return;
            }
            else
            {
                LevelLoader.LoadMenu(false);
            }
        }
        else
        {
            LevelLoader.LoadMenu(false);
        }

        this.gameObject.SetActive(false);
    }

    IEnumerator WaitAndOpenLootSummary()
    {
        // The waiting box appears only if a server update is in progress; the loop then polls once
        // per frame until the update ends or the GameManager is gone.
        if (GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress)
        {
            ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_waiting_for_server", "Waiting for server"), 3);
        }

        while (GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress)
        {
            yield return new WaitForEndOfFrame();
        }

        ModeManager.Instance.HideWaitingBox();

        UIStateManager.Instance.PushWindow("Game", "LootSummary");

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Sums XP loot won, rebuilds the starting XP as current XP minus the gain (not below 0), and
    /// finds the level that starting XP belonged to, stopping at 1000. Each level from there to the
    /// current one adds a pair of start and end bar fractions. For example, with level thresholds
    /// 0, 100 and 250, a start of 80 XP and a current XP of 130 at level 2, the pairs are (0.8, 1)
    /// and (0, 0.2), so the bar fills to the end and then refills to 0.2. On a loss the list stays
    /// empty and no segment animates.
    /// </summary>
    private IEnumerator XPTickUp()
    {
        int moneyGained = 0;
        xpGained = 0;

        List<float> levelLerpValues = new List<float>();
        int startXp = 0;

        if (isVictory)
        {
        	for (int i=0; i<LootManager.Instance.SavedLoot.Count; ++i)
            {
                LootTable.LootResult lr = LootManager.Instance.SavedLoot[i];
                LootItem li = lr.LootItem;
                if (li.type == LootItem.ItemType.MONEY)
                {
                    moneyGained += LootManager.Instance.SavedLoot[i].count;
                }
                else if (li.type == LootItem.ItemType.XP)
                {
                    xpGained += LootManager.Instance.SavedLoot[i].count;
                }
            }

            startXp = Mathf.Max(CharacterManager.Instance.SelectedCharacter.XP - xpGained,0);

            levelUpVisible = false;

            // Determine the level lerps 
            if (AccountManager.Instance != null
                && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
            {
                int startLevel = 1;
                startLevel = 1;
                while (startLevel < 1000) // 1000 = Max Level
                {
                    int reqXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(startLevel+1);
                    if (startXp < reqXp)
                    {
                        break;
                    }
                    startLevel++;
                }
                
                for (int i=startLevel; i<=CharacterManager.Instance.SelectedCharacter.Level; ++i)
                {
                    int levelStartXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(i);
                    int levelEndXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(i + 1);
                    if (i == startLevel && i == CharacterManager.Instance.SelectedCharacter.Level)
                    {
                        levelLerpValues.Add((float)(startXp - levelStartXp) / (float)(levelEndXp - levelStartXp));
                        levelLerpValues.Add((float)(CharacterManager.Instance.SelectedCharacter.XP - levelStartXp) / (float)(levelEndXp - levelStartXp));
                    }
                    else if (i == startLevel)
                    {
                        levelLerpValues.Add((float)(startXp - levelStartXp) / (float)(levelEndXp - levelStartXp));
                        levelLerpValues.Add(1f);
                    }
                    else if (i == CharacterManager.Instance.SelectedCharacter.Level)
                    {
                        levelLerpValues.Add(0f);
                        levelLerpValues.Add((float)(CharacterManager.Instance.SelectedCharacter.XP - levelStartXp) / (float)(levelEndXp - levelStartXp));
                    }
                    else
                    {
                        levelLerpValues.Add(0f);
                        levelLerpValues.Add(1f);
                    }
                }
                // Set a starting value
                xpGainedSlider.value = levelLerpValues[0];
            }
        }

        xpGainedText.text = "+" + xpGained;

        int xpProgress = 0;
        int xpRequired = 0;
        // The remaining XP shown is required minus progress; a negative UnlockedTier shows
        // placeholders, and the maximum level shows a max-level label instead.
        CharacterManager.Instance.SelectedCharacter.LevelProgress(out xpProgress, out xpRequired);
        // Set "Required to" text fields
        if (CharacterManager.Instance.SelectedCharacter.UnlockedTier >= 0)
        {
			if (CharacterManager.Instance.SelectedCharacter.Level < CharacterJaltaria.GetMaxLevel())
			{
				if(xpToNextLevel != null)
					xpToNextLevel.text = (xpRequired - xpProgress).ToString();
				nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_to_level", "To Level") + " " +  (CharacterManager.Instance.SelectedCharacter.Level + 1) + ":";
			}
			else 
			{
				if(xpToNextLevel != null)
					xpToNextLevel.text = string.Empty;
				nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_max_level_reached", "Max level reached!");
			}
        }
        else
        {
            if(xpToNextLevel != null)
			    xpToNextLevel.text = "--";
			nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_to_level", "To Level") + " --:";
        }

        float elapsedTime = 0;
        int levelNow;
        // Do the tick up
        loopingSoundInstance = SoundManager.Instance.PlayPooledCue(xpBarFillLoopSound, null, Vector3.zero);
        for (int i=0; i<levelLerpValues.Count; i+=2)
        {
            float startPerc = levelLerpValues[i];
            float endPerc = levelLerpValues[i+1];

            float tickUpTime = Mathf.Max(xpGainedMinTickupTime, (endPerc - startPerc)*xpGainedFullBarTickupTime);
            
            elapsedTime = 0;
            while (elapsedTime < tickUpTime)
            {
                // Unscaled time keeps the bar moving even when timeScale is 0, and the clamp makes
                // the last frame land exactly on endPerc.
                elapsedTime = Mathf.Clamp(elapsedTime + Time.unscaledDeltaTime, 0, tickUpTime);

                float percentTime = elapsedTime / tickUpTime;
                float currentXpPerc = Mathf.Lerp(startPerc, endPerc, percentTime);
                xpGainedSlider.value = currentXpPerc;

                yield return null;
            }
            // The completion cue plays once at the end of each segment, so once per level the bar
            // passes through.
            SoundManager.Instance.PlayPooledCue(xpBarFillCompleteSound, null, Vector3.zero);
        }
        loopingSoundInstance.Stop();
        loopingSoundInstance = null;

        int startLevelByXP = CharacterJaltaria.GetLevelByXP(startXp);
        levelNow = CharacterManager.Instance.SelectedCharacter.Level;

        // The level-up panel is offered only when the level computed from the starting XP is below
        // the character's current level.
        levelUpVisible = startLevelByXP < levelNow;

        if (nextButton != null)
            nextButton.interactable = true;
    }

}
