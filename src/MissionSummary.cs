/*
 * Runs the end-of-mission screen. It listens for the game state change into MISSION_COMPLETE or
 * GAME_OVER, activates itself and starts one of two coroutines. On failure, it shows the failure
 * panel after a delay. On victory, it waits for the account to load, then fills the labels, counts
 * up each score category with star animations and bonuses, and fills the XP bar across every level
 * gained. AnimationSpeed is shared state: it scales animator speed and tally timing,
 * SpeedUpMissionSummary raises it, and the victory coroutine sets it back to 1 after each stage.
 * The Next action stops all coroutines and goes on to the level-up panel, the loot summary or the
 * menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionSummary : MonoBehaviour {
  #region Public data
  /// <summary>
  /// Set in Awake and cleared in OnDestroy only while it still points at this object, so a newer
  /// instance is not wiped by an older one being destroyed.
  /// </summary>
  private static MissionSummary instance;

  public RectTransform victoryPanel;
  public RectTransform failurePanel;
  public LootSummary lootSummary;
  public LevelUpUI levelUpPanel;
  public UnityEngine.UI.Button failureReplayButton;
  public UnityEngine.UI.Button victoryReplayButton;
  public UnityEngine.UI.Button nextButton;

  public Sprite activeStarSprite;
  public Sprite inactiveStarSprite;

  public UnityEngine.UI.Text missionScoreText;
  public UnityEngine.UI.Text botScoreText;
  public UnityEngine.UI.Text timeScoreText;
  public UnityEngine.UI.Text totalScoreText;
  public UnityEngine.UI.Text missionValueText;
  public UnityEngine.UI.Text botKillsValueText;
  public UnityEngine.UI.Text timeValueText;
  public UnityEngine.UI.Text missionScoreTitle;

  public UnityEngine.UI.Image missionCompleteStar;
  public UnityEngine.UI.Image botKillsStar;
  public UnityEngine.UI.Image timeStar;
  public UnityEngine.UI.Text xpGainedText;
  public UnityEngine.UI.Slider xpGainedSlider;
  public UnityEngine.UI.Text goldText;
  public RectTransform levelUpGadget;


  public SoundCue completeSound;
  public SoundCue scoreTallyLoopSound;
  public SoundCue scoreTallyCompleteSound;
  public SoundCue totalScoreTallyCompleteSound;
  public SoundCue xpBarFillLoopSound;
  public SoundCue xpBarFillCompleteSound;
  public SoundCue levelUpSound;
  public SoundCue moneySound;
  public SoundCue starSound;
  public SoundCue scoreBonusSound;
  public SoundCue newRecordSound;

  public float cameraZoomDistance = 1.2f;
  public float cameraVerticalOffset = 0.5f;
  public float cameraLateralOffset = -0.75f;
  public float cameraZoomTime = 0.5f;

  public Animator animController;

  public Animator missionStarController;
  public Animator botStarController;
  public Animator timeStarController;
  public GameObject timePanel;
  public GameObject totalScoreLabel;

  /// <summary>
  /// These four delays are picked by DisplayDelay from the level type and the outcome.
  /// </summary>
  public float displayDelaySuccess = 2.0f;
  public float displayDelayFailure = 2.0f;
  public float displayDelayEndlessSuccess = 2.0f;
  public float displayDelayEndlessFailure = 2.0f;

  public float musicFadeTime = 2.0f;

  /// <summary>
  /// Each XP bar segment takes max(min, fraction filled × full-bar time) seconds.
  /// </summary>
  public float xpGainedMinTickupTime = 0.5f;
  public float xpGainedFullBarTickupTime = 1.0f;

  /// <summary>
  /// Totals of 1000 or less count up in the minimum time; larger totals take the full time.
  /// </summary>
  public float scoreMinTickupTime = 0.01f;
  public float scoreFullTickupTime = 1.0f;

  /// <summary>
  /// Both delays are divided by AnimationSpeed, so speeding up shortens the bonus pauses as well.
  /// </summary>
  public float scoreBonusPreDelay = 0.4f;
  public float scoreBonusPostDelay = 0.05f;

  public UnityEngine.UI.Text victoryText;
  public RectTransform newRecordGadget;
  public UnityEngine.UI.Text previousBestScore;
  public UnityEngine.UI.Text xpToNextLevel;
  public UnityEngine.UI.Text nextLevelLabel;
  public UnityEngine.UI.Text nameLabel;
  public UnityEngine.UI.Text levelLabel;
  public UnityEngine.UI.Text tierLabel;

  public RectTransform noDamageBonusGadget;
  public UnityEngine.UI.Text noDamageBonusScoreLabel;

  public UnityEngine.UI.Button speedUpButton;

  /// <summary>
  /// Any positive value wins over all four display delays. It is not serialized, so it only takes
  /// effect when set at runtime.
  /// </summary>
  [System.NonSerialized]
  [HideInInspector]
  public float displayDelayOverride = 0f;

  /// <summary>
  /// Shared by TallyScore, the XP bar fill and DoNextButton. It holds the most recently started
  /// looping cue so that cue can be stopped, including when Next cuts the sequence short.
  /// </summary>
  protected SoundCue loopingSoundInstance = null;
  protected PlayerController playerController;
  /// <summary>
  /// Only OnAccountLoaded sets this to true. Once it is true, later mission ends skip the account
  /// wait and the waiting box.
  /// </summary>
  protected bool accountLoaded = false;
  protected bool isVictory = false;
  /// <summary>
  /// DoNextButton checks this first, so a level-up goes before the loot summary.
  /// </summary>
  protected bool levelUpVisible = false;
  protected bool hasLoot = false;
  protected bool startedNextSequence = false;
  /// <summary>
  /// Best score for this level, captured when play enters RUNNING; the new total is compared
  /// against it to show the record badge.
  /// </summary>
  protected int prevPlayerLevelScore = 0;
  protected int moneyGained = 0;
  protected int xpGained = 0;
  /// <summary>
  /// Holds the victory coroutine while it runs. SpeedUpMissionSummary only acts while this is
  /// non-null.
  /// </summary>
  protected Coroutine missionSummaryCoroutine;
  #endregion

  #region Private data
  /// <summary>
  /// Handed back to WidgetDisableOldStyle on disable, then dropped.
  /// </summary>
  private UnityEngine.UI.RawImage[] renderTextures = null;

  protected float animationSpeed = 1.0f;
  #endregion

  #region Public Properties

  public static MissionSummary Instance {
    get {
      return instance;
    }
  }

  /// <summary>
  /// An override above zero wins. Otherwise endless levels pick by whether the player is dead,
  /// other levels pick by whether the state is MISSION_COMPLETE, and with no level the delay is 1
  /// second.
  /// </summary>
  public float DisplayDelay {
    get {
      if (displayDelayOverride > 0f) {
        return displayDelayOverride;
      } else if (Level.Instance != null) {
        if (Level.Instance is LevelEndless) {
          return GameManager.Instance.Player.IsDead ? displayDelayEndlessFailure : displayDelayEndlessSuccess;
        } else {
          return GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE ? displayDelaySuccess : displayDelayFailure;
        }
      } else {
        return 1.0f;
      }
    }
  }

  /// <summary>
  /// The setter copies the value onto every assigned animator. The value is 1 for normal play and 5
  /// after a speed-up request.
  /// </summary>
  public float AnimationSpeed {
    get { return animationSpeed; }
    set {
      animationSpeed = value;
      if (animController != null) {
        animController.speed = animationSpeed;
      }
      if (animController != null) {
        animController.speed = animationSpeed;
      }
      if (missionStarController != null) {
        missionStarController.speed = animationSpeed;
      }
      if (botStarController != null) {
        botStarController.speed = animationSpeed;
      }
      if (timeStarController != null) {
        timeStarController.speed = animationSpeed;
      }
    }
  }
  #endregion

  #region MonoBehaviour methods

  /// <summary>
  /// Registers for the GameManager spawn and then deactivates the object. Start and OnEnable
  /// therefore run only when the summary is first shown.
  /// </summary>
  private void Awake() {
    instance = this;
    xpGainedSlider.interactable = false;
    GameManager.AddOnSpawnedCallback(OnGameManagerSpawned);
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Warms the sound pool with one instance of each cue that plays during the tally, so the first
  /// playback does not have to allocate.
  /// </summary>
  private void Start() {
    SoundManager.Instance.EnsureSoundCueExistsInPool(scoreTallyLoopSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(scoreTallyCompleteSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(xpBarFillLoopSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(xpBarFillCompleteSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(levelUpSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(starSound, 1);
    SoundManager.Instance.EnsureSoundCueExistsInPool(scoreBonusSound, 1);
  }

  /// <summary>
  /// The raw images returned here are held in renderTextures until OnDisable releases them.
  /// </summary>
  protected void OnEnable() {
    renderTextures = SimplePlayerPreviewWidget.WidgetEnableOldStyle(gameObject);
  }

  protected void OnDisable() {
    SimplePlayerPreviewWidget.WidgetDisableOldStyle(renderTextures);
    renderTextures = null;
  }

  #endregion

  #region Private methods

  /// <summary>
  /// Hooks the state-change event and the player spawn callback; both are needed before any summary
  /// can be shown.
  /// </summary>
  private void OnGameManagerSpawned () {
    GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
    GameManager.Instance.AddPlayerSpawnedCallback (OnPlayerSpawned);
  }

  /// <summary>
  /// Returns true at the first saved loot item that LootList allows to display. An empty list gives
  /// false.
  /// </summary>
  private bool HaveLootItemsToDisplay()
  {
    bool foundItem = false;
    foreach (var item in LootManager.Instance.SavedLootAsStatItems)   // local saved loot
    {
      if (LootList.ShouldDisplayItem(item))
      {
        foundItem = true;
        break;
      }
    }
    return foundItem;
  }

  /// <summary>
  /// Besides recording the previous best score on RUNNING, this starts the summary only on the step
  /// from an unfinished state to a finished one.
  /// </summary>
  private void OnGameStateChanged (GameManager.GameState oldState, GameManager.GameState newState) {
    if (newState == GameManager.GameState.RUNNING) {
      // Record the score for the player's current level so we can display it at the end of the level
      if (AccountManager.Instance != null && LevelLoader.Level != null) {
        this.prevPlayerLevelScore = AccountManager.Instance.GetScoreForLevel(LevelLoader.Level.key);
      }
    }
    // Because of this check, a change straight from MISSION_COMPLETE to GAME_OVER (or the reverse)
    // does not start a second summary.
    bool previouslyFinished = (oldState == GameManager.GameState.MISSION_COMPLETE || oldState == GameManager.GameState.GAME_OVER);
    bool finishedNow = (newState == GameManager.GameState.MISSION_COMPLETE || newState == GameManager.GameState.GAME_OVER);
    if (previouslyFinished == false && finishedNow == true) {
      // Nothing is shown until a player has spawned, and nothing is shown in challenge mode.
      if (playerController != null && AccountManager.Instance.ChallengeMode == false) {
        if (accountLoaded == false){
          // Registers for the load event and schedules the waiting box for 1 second later;
          // ShowWaitingBox checks the flag again, so a fast load shows no box.
          AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, false);
          Invoke ("ShowWaitingBox", 1.0f);
        }
        if (newState == GameManager.GameState.MISSION_COMPLETE) {
          isVictory = true;
        } else {
          isVictory = false;
        }
        // Counts all saved loot; HaveLootItemsToDisplay later filters out items that should not be
        // displayed.
        hasLoot = LootManager.Instance.SavedLootAsStatItems.Count > 0;
        startedNextSequence = false;
        if (nextButton != null) {
          nextButton.interactable = false;
        }
        victoryPanel.gameObject.SetActive(false);
        failurePanel.gameObject.SetActive(false);
        levelUpGadget.gameObject.SetActive(false);

        if (isVictory) {
          // The victory sequence starts only when the object was inactive, which prevents a second
          // concurrent run. The failure coroutine starts even if the object was already active.
          if (gameObject.activeSelf == false) {
            gameObject.SetActive(true);
            missionSummaryCoroutine = StartCoroutine(AnimateMissionSummary());
            if (Level.Instance != null && Level.Instance.LevelType != AccountManager.LevelType.ENDLESS) {
              SoundManager.Instance.PlayPooledCue(this.completeSound, null, Vector3.zero);
            }
          }
        } else {
          if (gameObject.activeSelf == false) {
            gameObject.SetActive(true);
          }
          StartCoroutine(AnimateMissionFailure());
        }
      }
    }
  }

  /// <summary>
  /// Unregisters itself after the first load so the callback does not fire on later loads.
  /// </summary>
  private void OnAccountLoaded () {
    accountLoaded = true;
    ModeManager.Instance.HideWaitingBox ();
    AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
  }

  /// <summary>
  /// Called by name through Invoke, so renaming this method also needs the string changed.
  /// </summary>
  private void ShowWaitingBox () {
    if (accountLoaded == false) {
      ModeManager.Instance.ShowWaitingBox (LocalizationManager.Instance.GetLocalizedString ("key_waiting_for_server", "Waiting for server"), 3.0f);
    }
  }

  /// <summary>
  /// Starts the defeat music fade first, then shows the failure panel after the delay. Next becomes
  /// usable only then.
  /// </summary>
  private IEnumerator AnimateMissionFailure () {
    MusicManager.Instance.FadeToSecondaryAudio("defeat", musicFadeTime);

    yield return new WaitForSeconds (DisplayDelay);

    victoryPanel.gameObject.SetActive(false);
    failurePanel.gameObject.SetActive(true);
    failureReplayButton.gameObject.SetActive(GameManager.ShowReplayButton());
    if (nextButton != null)
    {
      nextButton.interactable = true;
    }
  }

  /// <summary>
  /// Unsubscribes itself so it runs once per tutorial end.
  /// </summary>
  private void RestoreNextButton ()
  {
    TutorialMenu.OnTutorialEnd -= RestoreNextButton;
    if (nextButton != null)
    {
      nextButton.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Stages, in order: hide panels, fade music, wait, wait for the account, fill labels, tally the
  /// mission, bot and time scores with their stars, tally the total, fill the XP bar, show gold,
  /// then enable Next.
  /// </summary>
  private IEnumerator AnimateMissionSummary () {
    AnimationSpeed = 1.0f;

    if (speedUpButton != null)
    {
      speedUpButton.gameObject.SetActive(true);
    }


    MenuUIManager.Instance.RefreshPreviews ();
    levelUpGadget.gameObject.SetActive(false);
    victoryPanel.gameObject.SetActive(false);
    failurePanel.gameObject.SetActive(false);
    newRecordGadget.gameObject.SetActive(false);
    noDamageBonusGadget.gameObject.SetActive(false);
    totalScoreLabel.SetActive(false);
    victoryReplayButton.gameObject.SetActive(false);

    MusicManager.Instance.FadeToSecondaryAudio("victory", musicFadeTime);

    // DisplayDelay is read after the fade has started, so the music change and the delay overlap.
    yield return new WaitForSeconds (DisplayDelay);

    // The level keyed "city0" hides the time panel; the time tally below is skipped for the same
    // key.
    if (LevelLoader.Level.key == "city0") {
      timePanel.SetActive(false);
    }
    else {
      timePanel.SetActive(true);
    }

    // Next stays hidden until RestoreNextButton runs when the victory-screen tutorial ends.
    if (nextButton != null && !TutorialManager.HasTutorialShown(TutorialId.VictoryScreen))
    {
      nextButton.gameObject.SetActive(false);
      TutorialMenu.OnTutorialEnd += RestoreNextButton;
    }

    Level level = Level.Instance;

    playerController.ShowHUD(false);

    // Counts down by frame time from 45.3 seconds. When it runs out, the sequence ends with the
    // panels still hidden and the waiting box removed.
    float timeout = 45.3f;
    while (!accountLoaded)
    {
      timeout -= Time.deltaTime;
      if (timeout <= 0f)
      {
        AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
        ModeManager.Instance.HideWaitingBox();
        Debug.LogWarning("Exiting the mission summary animation sequence because server connection fail.");
        yield break;
      }
      yield return null;
    }

    missionScoreText.text = string.Empty;
    botScoreText.text = string.Empty;
    timeScoreText.text = string.Empty;
    totalScoreText.text = string.Empty;

    missionCompleteStar.sprite = inactiveStarSprite;
    botKillsStar.sprite = inactiveStarSprite;
    timeStar.sprite = inactiveStarSprite;
    goldText.text = string.Empty;
    xpGainedSlider.value = 0f;

    previousBestScore.text = "--";

    missionScoreTitle.text = LocalizationManager.Instance.GetLocalizedString("prompt_complete", "Complete:");
    missionValueText.text = LocalizationManager.Instance.GetLocalizedString("str_yes", "Yes");

    // Reset before summing so values from an earlier mission do not carry over.
    moneyGained = 0;
    xpGained = 0;
    int startXp = 0;
    var levelLerpValues = new List<float>();
    // Design constant, defaulting to 2000; it is added to a category's shown score when its star
    // is earned.
    var scoreStarBonus = AccountManager.GetDesignConstantInt("ScoreStarBonus", 2000);

    if (isVictory) {
      // Sums money and XP from saved loot; other item types add nothing here.
      for (int i = 0; i < LootManager.Instance.SavedLoot.Count; i++) {
        LootTable.LootResult item = LootManager.Instance.SavedLoot[i];
        LootItem lootItem = item.LootItem;
        if (lootItem.type == LootItem.ItemType.MONEY) {
          moneyGained += LootManager.Instance.SavedLoot[i].count;
        } else if (lootItem.type == LootItem.ItemType.XP) {
          xpGained += LootManager.Instance.SavedLoot[i].count;
        }
      }

      levelUpVisible = false;
      if (AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED) {
        // First, calculate which levels the character gained XP in and where the character initially started on last level
        startXp = Mathf.Max(CharacterManager.Instance.SelectedCharacter.XP - xpGained, 0);
        int startLevel = 1;

        startLevel = 1;
        // Steps the level up while startXp reaches the next level's minimum XP. The loop stops at
        // 1000.
        while (startLevel < 1000) {
          int reqXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(startLevel + 1);

          if (startXp < reqXp) {
            break;
          }
          startLevel++;
        }

        // Builds (start, end) bar fractions for each level from startLevel to the current level.
        // Example: minimums L3=100, L4=200, L5=400, startXp 150 and XP 250 give the pairs (0.5,
        // 1.0) and (0, 0.25).
        for (int i = startLevel; i <= CharacterManager.Instance.SelectedCharacter.Level; i++) {
          int levelStartXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(i);
          int levelEndXp = CharacterManager.Instance.SelectedCharacter.GetMinXPForLevel(i + 1);

          // When no level was gained, a single pair runs from the start fraction to the current
          // fraction.
          if (i == startLevel && i == CharacterManager.Instance.SelectedCharacter.Level) {
            levelLerpValues.Add((float)(startXp - levelStartXp) / (float)(levelEndXp - levelStartXp));
            levelLerpValues.Add((float)(CharacterManager.Instance.SelectedCharacter.XP - levelStartXp) / (float)(levelEndXp - levelStartXp));
          } else if (i == startLevel) {
            levelLerpValues.Add((float)(startXp - levelStartXp) / (float)(levelEndXp - levelStartXp));
            levelLerpValues.Add(1.0f);
          } else if (i == CharacterManager.Instance.SelectedCharacter.Level) {
            levelLerpValues.Add(0f);
            levelLerpValues.Add((float)(CharacterManager.Instance.SelectedCharacter.XP - levelStartXp) / (float)(levelEndXp - levelStartXp));
          } else {
            levelLerpValues.Add(0.0f);
            levelLerpValues.Add(1.0f);
          }
        }
        // The bar starts at the pre-mission fraction before the fill animation.
        xpGainedSlider.value = levelLerpValues[0];
      }
    }

    nameLabel.text = CharacterManager.Instance.SelectedCharacter.Meta.characterName;


    int xpProgress, xpRequired;
    CharacterManager.Instance.SelectedCharacter.LevelProgress(out xpProgress, out xpRequired);
    // A negative unlocked tier shows dashes in place of level, tier and XP-to-next.
    if (CharacterManager.Instance.SelectedCharacter.UnlockedTier >= 0) {
      // At max level the XP-to-next text is blanked and the label says the maximum level has been
      // reached.
      if (CharacterManager.Instance.SelectedCharacter.Level < CharacterJaltaria.GetMaxLevel()) {
        if (xpToNextLevel != null) {
          xpToNextLevel.text = (xpRequired - xpProgress).ToString();
        }
        nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString ("key_to_level","To Level") + " " + (CharacterManager.Instance.SelectedCharacter.Level + 1).ToString() + ":";
      } else {
        if (xpToNextLevel != null) {
          xpToNextLevel.text = string.Empty;
        }
        nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString ("key_max_level_reached","Max level reached!");
      }
      levelLabel.text = LocalizationManager.Instance.GetLocalizedString ("level", "Level") + " " + CharacterManager.Instance.SelectedCharacter.Level.ToString();
      tierLabel.text = LocalizationManager.Instance.GetLocalizedString ("tier","Tier") + " " + (CharacterManager.Instance.SelectedCharacter.UnlockedTier + 1).ToString();
    } else {
      if (xpToNextLevel != null) {
        xpToNextLevel.text = "--";
      }
      levelLabel.text = LocalizationManager.Instance.GetLocalizedString ("level", "Level") + " --";
      tierLabel.text = LocalizationManager.Instance.GetLocalizedString ("tier","Tier") + " --";
      nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString ("key_to_level","To Level") + " --:";
    }

    // Only replayable levels show the stored best score, with "--" if no status exists.
    if (LevelLoader.Level.replayable) {
      previousBestScore.text = "--";
      Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(LevelLoader.Level.key);
      if (status != null) {
        previousBestScore.text = status.score.ToString();
      }
      previousBestScore.gameObject.SetActive(true);
    } else {
      previousBestScore.gameObject.SetActive(false);
    }

    xpGainedText.text = "+" + xpGained;

    // Endless dasher shows checkpoints and elapsed time; other modes show kills out of the level's
    // bot count and the mission timer.
    if (level.GameMode == GameMode.ENDLESS_DASHER) {
      missionScoreTitle.text = LocalizationManager.Instance.GetLocalizedString("prompt_checkpoints", "Checkpoints:");
      victoryText.text = LocalizationManager.Instance.GetLocalizedString("hdr_complete", "Complete!");
      float missionSeconds = GameManager.Instance.TimeElapsed;

      botKillsValueText.text = GameManager.Instance.BotsKilled.ToString();
      missionValueText.text = GameManager.Instance.CheckPointsReached.ToString();
      // Example: 125.5 s gives mins 2 and secs 5.5, shown as "02:05.50".
      int mins = Mathf.FloorToInt(missionSeconds) / 60;
      float secs = missionSeconds - mins * 60;
      timeValueText.text = string.Format("{0:00}:{1:00.00}", mins, secs);
    } else {  // situation, story
      victoryText.text = LocalizationManager.Instance.GetLocalizedString("hdr_victory", "Victory!");
      float missionSeconds = GameManager.Instance.MissionTimer;

      botKillsValueText.text = GameManager.Instance.BotsKilled.ToString() + "/" + LevelLoader.Level.botCount.ToString();

      int mins = Mathf.FloorToInt(missionSeconds) / 60;
      float secs = missionSeconds - mins * 60;
      timeValueText.text = string.Format ("{0:00}:{1:00.00}", mins, secs);
    }

    // put all player previews into victory pose and play animation
    CharacterPreviewAnchor[] previews = FindObjectsOfType(typeof(CharacterPreviewAnchor)) as CharacterPreviewAnchor[];
    // Puts every preview character into the Victory animation, blending over 0.1.
    for (int i = 0; i < previews.Length; i++) {
      CharacterPreviewAnchor preview = previews[i];
      if (preview != null) {
        preview.CrossFadeAnimationState("Victory", 0.1f, 0.5f);
      }
    }

    totalScoreLabel.SetActive(true);
    victoryPanel.gameObject.SetActive(true);
    if (animController != null) {
      // The score group slides in fully before any number starts counting.
      yield return StartCoroutine(PlayAndWaitForAnimatorState(animController, "VictoryPanel_ScoreGroupSlideIn"));
    }
    yield return StartCoroutine(TallyScore(missionScoreText, level.CalculateCompletionScoreValue(), scoreTallyCompleteSound));

    // An earned star animates, plays its sound, and then the field jumps to completion value plus
    // the star bonus.
    if (level.GotLevelCompletionStar())
    {
      missionCompleteStar.sprite = activeStarSprite;
      yield return StartCoroutine(PlayAndWaitForAnimatorState(missionStarController, "starImage_Activate"));
      if (this.starSound != null)
      {
        SoundManager.Instance.PlayPooledCue(this.starSound, null, Vector3.zero);
      }
      yield return StartCoroutine(this.AddScoreBonus(missionScoreText, level.CalculateCompletionScoreValue(), scoreStarBonus));
    }
    else
    {
      missionCompleteStar.sprite = inactiveStarSprite;
    }
    // Resetting here means a speed-up lasts only until the end of the current stage.
    AnimationSpeed = 1.0f;

    yield return StartCoroutine(this.TallyScore(this.botScoreText, level.CalculateBotScoreValue(), this.scoreTallyCompleteSound));

    if (level.GotBotKillStar())
    {
      botKillsStar.sprite = activeStarSprite;
      yield return StartCoroutine(this.PlayAndWaitForAnimatorState(this.botStarController, "starImage_Activate"));
      if (this.starSound != null)
      {
        SoundManager.Instance.PlayPooledCue(this.starSound, null, Vector3.zero);
      }
      yield return StartCoroutine(this.AddScoreBonus(this.botScoreText, level.CalculateBotScoreValue(), scoreStarBonus));
    }
    else
    {
      botKillsStar.sprite = inactiveStarSprite;
    }
    AnimationSpeed = 1.0f;

    // Same key check as the time panel above: no time tally or star for "city0".
    if (LevelLoader.Level.key != "city0") {
      yield return StartCoroutine(this.TallyScore(this.timeScoreText, level.CalculateTimeScoreValue(), this.scoreTallyCompleteSound));
      if (level.GotTimeStar())
      {
        timeStar.sprite = activeStarSprite;
        yield return StartCoroutine(PlayAndWaitForAnimatorState(timeStarController, "starImage_Activate"));
        if (this.starSound != null)
        {
          SoundManager.Instance.PlayPooledCue(this.starSound, null, Vector3.zero);
        }
        yield return StartCoroutine(this.AddScoreBonus(this.timeScoreText, level.CalculateTimeScoreValue(), scoreStarBonus));
      }
      else
      {
        timeStar.sprite = inactiveStarSprite;
      }
    }

    // The no-damage gadget shows when the run took no damage; the total below uses
    // GotNoDamageBonus to decide whether the bonus is included.
    if (GameManager.Instance.NoDamageThisRun)
    {
      this.noDamageBonusScoreLabel.text = level.CalculateNoDamageBonusPointsValue().ToString();
      this.noDamageBonusGadget.gameObject.SetActive(true);
    }

    AnimationSpeed = 1.0f;
    int newTotalScore = level.GotNoDamageBonus() ? level.CalculateLevelScoreWithNoDamageBonus() : level.CalculateLevelScore();
    yield return StartCoroutine(this.TallyScore(this.totalScoreText, newTotalScore, this.totalScoreTallyCompleteSound));

    // Compared with the best score captured at RUNNING, so a score saved during this mission does
    // not hide the record.
    if (newTotalScore > prevPlayerLevelScore) {
      this.newRecordGadget.gameObject.SetActive(true);
      SoundManager.Instance.PlayPooledCue(this.newRecordSound, null, Vector3.zero);
    }

    AnimationSpeed = 1.0f;

    float elapsedTime = 0f;

    // One looping cue covers every segment; it is stopped after the last one.
    this.loopingSoundInstance = SoundManager.Instance.PlayPooledCue (this.xpBarFillLoopSound, null, Vector3.zero);
    for (int i = 0; i < levelLerpValues.Count; i+=2) {
      float startPerc = levelLerpValues[i];
      float endPerc = levelLerpValues[i+1];
      // Example with min 0.5 s and full 1 s: the 0.5→1.0 segment and the 0→0.25 segment both take
      // 0.5 s.
      float tickUpTime = Mathf.Max(xpGainedMinTickupTime, (endPerc - startPerc) * this.xpGainedFullBarTickupTime);
      elapsedTime = 0f;
      while (elapsedTime < tickUpTime) {
        // Uses unscaled time multiplied by AnimationSpeed. The clamp makes the last frame land
        // exactly on endPerc.
        elapsedTime = Mathf.Clamp (elapsedTime + Time.unscaledDeltaTime * AnimationSpeed, 0f, tickUpTime);
        float percentTime = elapsedTime / tickUpTime;
        float currentXpPerc = Mathf.Lerp(startPerc, endPerc, percentTime);
        xpGainedSlider.value = currentXpPerc;
        yield return null;
      }

      // An end fraction of 1 means a level boundary was crossed, so the level-up gadget and sound
      // play instead of the fill-complete sound.
      if (endPerc == 1f) {
        this.levelUpGadget.gameObject.SetActive(true);
        SoundManager.Instance.PlayPooledCue(this.levelUpSound, null, Vector3.zero);
      }
      else
      {
        SoundManager.Instance.PlayPooledCue(this.xpBarFillCompleteSound, null, Vector3.zero);
      }
    }

    AnimationSpeed = 1.0f;

    if (this.loopingSoundInstance != null) {
      this.loopingSoundInstance.Stop();
    }

    // Gold is shown all at once, after the XP bar finishes.
    goldText.text = moneyGained.ToString();
    SoundManager.Instance.PlayPooledCue(this.moneySound, null, Vector3.zero);

    if (speedUpButton != null)
    {
      speedUpButton.gameObject.SetActive(false);
    }

    AnimationSpeed = 1.0f;

    // Clearing the handle turns further speed-up requests into no-ops.
    missionSummaryCoroutine = null;

    // Compares the level at the start XP with the level at the current XP, so DoNextButton opens
    // the level-up panel only when a level was gained.
    int startLevelByXP = CharacterJaltaria.GetLevelByXP(startXp);
    int currentLevelByXP = CharacterJaltaria.GetLevelByXP(CharacterManager.Instance.SelectedCharacter.XP);
    levelUpVisible = (startLevelByXP < currentLevelByXP);
    if (this.nextButton != null) {
      this.nextButton.interactable = true;
    }
    if (this.victoryReplayButton != null)
    {
      this.victoryReplayButton.gameObject.SetActive(GameManager.ShowReplayButton());
    }

    TutorialManager.ShowTutorialIfNeeded(TutorialId.VictoryScreen, this, false);
  }

  /// <summary>
  /// Only takes effect while the victory sequence runs. The next stage reset inside that sequence
  /// puts the speed back to 1.
  /// </summary>
  public void SpeedUpMissionSummary ()
  {
    if (missionSummaryCoroutine != null)
    {
      AnimationSpeed = 5.0f;
    }
  }

  /// <summary>
  /// Counts the field up from 0 with thousands separators, then sets the exact target and plays the
  /// completion cue. Example: a target of 5000 takes 1 s, while 800 takes 0.01 s.
  /// </summary>
  private IEnumerator TallyScore(UnityEngine.UI.Text fieldToUpdate, int targetValue, SoundCue completeSound) {
    float endVal = targetValue;
    float tickUpTime = (targetValue <= 1000) ? scoreMinTickupTime : scoreFullTickupTime;
    float elapsedTime = 0f;
    // Replaces loopingSoundInstance, so only the latest looping cue can be stopped from elsewhere.
    loopingSoundInstance = SoundManager.Instance.PlayPooledCue(scoreTallyLoopSound, null, Vector3.zero);
    while (elapsedTime < tickUpTime) {
      elapsedTime = Mathf.Clamp(elapsedTime + Time.unscaledDeltaTime * AnimationSpeed, 0f, tickUpTime);
      float percentTime = elapsedTime / tickUpTime;
      float currentVal = Mathf.Lerp(0f, endVal, percentTime);
      // Rounding up shows at least 1 as soon as any time has passed.
      int current = Mathf.CeilToInt(currentVal);
      fieldToUpdate.text = current.ToString("N0");
      yield return null;
    }
    fieldToUpdate.text = targetValue.ToString("N0");
    SoundManager.Instance.PlayPooledCue(completeSound, null, Vector3.zero);
    if (loopingSoundInstance != null) {
      loopingSoundInstance.Stop();
    }
  }

  /// <summary>
  /// Shows preValue plus bonus after a pause. At speed 5, the 0.4 s pause becomes 0.08 s.
  /// </summary>
  private IEnumerator AddScoreBonus (UnityEngine.UI.Text fieldToUpdate, int preValue, int bonusValue) {
    yield return new WaitForSeconds(scoreBonusPreDelay / AnimationSpeed);
    fieldToUpdate.text = (preValue + bonusValue).ToString("N0");
    if (scoreBonusSound != null) {
      SoundManager.Instance.PlayPooledCue (scoreBonusSound, null, Vector3.zero);
    }
    yield return new WaitForSeconds(scoreBonusPostDelay / AnimationSpeed);
  }

  private void OnPlayerSpawned(PlayerController player) {
    playerController = player;
  }

  private void OnDestroy () {
    GameManager.RemoveOnSpawnedCallback (OnGameManagerSpawned);
    TutorialMenu.OnTutorialEnd -= RestoreNextButton;

    if (instance == this) {
      instance = null;
    }
  }

  /// <summary>
  /// Escape triggers Next only when the button is active and enabled in the hierarchy; its
  /// interactable flag is not checked.
  /// </summary>
  public void OnGUI() {
    if (Event.current.type == EventType.KeyDown
      && Event.current.keyCode == KeyCode.Escape
      && nextButton.isActiveAndEnabled)
    {
      OnNextButtonTouch();
    }
  }

  #endregion

  /// <summary>
  /// The flag makes repeated presses do nothing. StopAllCoroutines cuts off a tally or the XP fill
  /// mid-way, which is why DoNextButton stops the looping sound.
  /// </summary>
  public void OnNextButtonTouch() {
    if (!startedNextSequence) {
      startedNextSequence = true;
      StopAllCoroutines();

      StartCoroutine(DoNextButton());
    }
  }

  /// <summary>
  /// After the slide-out, a game over goes to the menu. Otherwise a level-up opens the level-up
  /// panel with the XP gained, displayable loot opens the loot summary, and anything else loads the
  /// menu. The summary then deactivates itself.
  /// </summary>
  public IEnumerator DoNextButton() {
    if (this.loopingSoundInstance != null) {
      this.loopingSoundInstance.Stop();
    }
    if (animController != null) {
      yield return StartCoroutine(PlayAndWaitForAnimatorState(animController, "VictoryPanel_ScoreGroupSlideOut"));
    }

    if (GameManager.Instance.CurrentGameState != GameManager.GameState.GAME_OVER) {
      if (this.levelUpVisible) {
        this.levelUpPanel.Show(xpGained);
      } else if (hasLoot && HaveLootItemsToDisplay()) {
        yield return StartCoroutine(WaitAndOpenLootSummary());
      } else {
        LevelLoader.LoadMenu(false);
      }
    } else {
      LevelLoader.LoadMenu(false);
    }
    if (gameObject != null) {
      gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Shows the waiting box only if a mission status update is in progress, then polls once per
  /// frame until it finishes before pushing the loot window.
  /// </summary>
  private IEnumerator WaitAndOpenLootSummary()
  {
    // wait for level save to complete, if one is in progress
    if (GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress)
    {
      ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_waiting_for_server", "Waiting for server"), 3.0f);
    }

    while (GameManager.Instance != null && GameManager.Instance.MissionStatusUpdateInProgress)
    {
      yield return new WaitForEndOfFrame();
    }

    ModeManager.Instance.HideWaitingBox();
    UIStateManager.Instance.PushWindow("Game", "LootSummary");
  }

  /// <summary>
  /// If the level fails to load, shows the replay error and logs an analytics event; the summary
  /// stays open in that case.
  /// </summary>
  public void OnReplayButtonTouch() {
    if (this == null || gameObject == null) {
      return;
    }
    if (!LevelLoader.LoadLevel()) {
      MenuUIManager.Instance.ShowMsgBox(LevelLoader.GetReplayErrorString(), null, false);
      Analytics.LogAnalytic("Errors", "Type", "ReplayButtonFailed");
    }
    else {
      gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The waiter is set up before Play. Play is skipped when there is no animator or controller, but
  /// the waiter's Wait is still awaited.
  /// </summary>
  private IEnumerator PlayAndWaitForAnimatorState(Animator anim, string stateName) {

    UIAnimationStateWaitHelper waiter = new UIAnimationStateWaitHelper();
    waiter.Setup(anim, stateName);
    if (anim != null && anim.runtimeAnimatorController != null) {
      anim.Play(stateName);
    }
    yield return StartCoroutine(waiter.Wait());
  }
}
