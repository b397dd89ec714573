/*
 * Drives one level node on the menu map. It resolves its zone and level for the current or
 * overridden difficulty, and asks CheckLevelAvailability whether that level can be played. From
 * the result it swaps node materials, sets challenge flags, fills the countdown and stock text,
 * and may center the map. A static queue shared by all nodes creates one 2D overlay per frame,
 * using a coroutine run by whichever node is the current loader. Refreshes happen on Start,
 * OnEnable, difficulty changes, account load and static data load. Loading ends in the static
 * LoadLevel, which hands the level to OnLevelMetaLoadLevel subscribers or loads it directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelMeta : MonoBehaviour
{
    public string zoneKey;
    public string levelKey;

    /// <summary>
    /// MAX_DIFF means no override; any other value replaces the account difficulty when
    /// RefreshLevel builds the level key.
    /// </summary>
    public AccountManager.LevelDifficulty overrideDifficulty = AccountManager.LevelDifficulty.MAX_DIFF;

    protected LevelLoader.ZoneDetails zone;
    protected LevelDetails level;
    protected Level.LevelStatus levelStatus;

    /// <summary>
    /// True only when the last availability check returned Available; written by
    /// UpdateProgressDisplay, UpdateStockDisplay and CheckAndLoadLevel.
    /// </summary>
    protected bool available = false;
    /// <summary>
    /// Set only by UpdateProgressDisplay, in challenge mode, when the challenger's score is 0 or
    /// more; the instance LoadLevel reads it to refuse levels the opponent has not played.
    /// </summary>
    protected bool opponentPlayed = false;

    public MeshRenderer[] buildingRenderers;
    public Material buildingLockedMaterial;
    public Material buildingPlayedMaterial;
    public Material buildingUnplayedMaterial;

    public MeshRenderer[] heroBuildingRenderers;
    public Material heroBuildingLockedMaterial;
    public Material heroBuildingPlayedMaterial;
    public Material heroBuildingUnplayedMaterial;

    public MeshRenderer ringRenderer;
    public Material ringLockedMaterial;
    public Material ringPlayedMaterial;
    public Material ringUnplayedMaterial;

    public MeshRenderer connectorRenderer;
    public Material connectorLockedMaterial;
    public Material connectorPlayedMaterial;
    public Material connectorUnplayedMaterial;

    public TextMesh countdownText;
    public Text countdownUIText;
    public Text stockText;

    public GameObject playerFlag;
    public GameObject opponentFlag;

    public MapNodeOverlay overlayPrefab;
    protected MapNodeOverlay overlay2d;

    /// <summary>
    /// Key of a level node the map should center on. The matching node clears it 0.1 seconds after
    /// centering, and while it is non-empty no node does its unplayed-level centering.
    /// </summary>
    public static string forceCenterOnNodeKey = string.Empty;

    /// <summary>
    /// Reasons returned by CheckLevelAvailability as plain ints. Checks run in the declared order
    /// from PrereqNotMet to RelayNotActive, and the first failing one is returned; OK is an alias
    /// for Available.
    /// </summary>
    public enum AvailabilityCode
    {
        Available = 0,
        PrereqNotMet,
        NotReplayable,
        OutOfStock,
        OnDelay,
        EliteNotCompletedNormalLevel,
        NotEnoughStamina,
        EventNotActive,
        RelayNotActive,
        NotReady,
        OK = Available
    }

    public delegate void LevelMetaEvent(LevelDetails _level, LevelLoader.ZoneDetails _zone);

    // static completion notification
    private static event LevelMetaEvent onLevelMetaLoadLevel = null;
    /// <summary>
    /// Raised by the static LoadLevel instead of loading directly, whenever there is at least one
    /// subscriber and the level is not NotReplayable.
    /// </summary>
    public static event LevelMetaEvent OnLevelMetaLoadLevel
    {
        add => onLevelMetaLoadLevel += value;
        remove => onLevelMetaLoadLevel -= value;
    }

    public LevelLoader.ZoneDetails Zone { get { return zone; } }
    public LevelDetails Level { get { return level; } }
    public float HighScore { get; protected set; }
    public bool Available { get { return available; } }

    // display updating
    private static SortedDictionary<LevelDetails, LevelMeta> overlayQueue = new SortedDictionary<LevelDetails, LevelMeta>();
    /// <summary>
    /// Node whose coroutine drains the overlay queue, which is keyed and ordered by LevelDetails
    /// with at most one entry per level; only this node stops the coroutine in OnDisable or
    /// restarts it in OnEnable.
    /// </summary>
    private static LevelMeta levelMetaLoader = null;

    protected void Start()
    {
        RefreshDisplays();

        // Removing before adding keeps at most one registration of this handler on the difficulty
        // event.
        AccountManager.Instance.OnGameDifficultyChanged -= GameDifficultyHandler;
        AccountManager.Instance.OnGameDifficultyChanged += GameDifficultyHandler;
        AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
    }

    private void Update()
    {
        // Per-frame refresh runs only while the text objects are active; UpdateCountdownDisplay
        // hides the countdown once its timer completes, which also ends this polling.
        if ((countdownText != null && countdownText.gameObject.activeSelf) || (countdownUIText != null && countdownUIText.gameObject.activeSelf))
        {
            UpdateCountdownDisplay();
        }

        if (stockText != null && stockText.gameObject.activeSelf)
        {
            UpdateStockDisplay();
        }
    }

    private void OnEnable()
    {
        // If this node owns the overlay queue and entries remain, the coroutine halted in
        // OnDisable is started again.
        if (this == levelMetaLoader && overlayQueue.Count > 0)
        {
            StartCoroutine(CreateOverlays());
        }
        RefreshDisplays();
    }

    private void OnDisable()
    {
        if (this == levelMetaLoader)
        {
            StopAllCoroutines();
        }
    }

    /// <summary>
    /// Resets level, then looks up the zone and the level whose key is levelKey followed by the
    /// difficulty suffix from DiffKeys; if either lookup fails, level stays null. A found level
    /// with an overlay prefab and no overlay yet is queued once. Either the first entry into an
    /// empty queue, or any entry while no loader exists, makes this node the loader and starts
    /// CreateOverlays.
    /// </summary>
    protected void RefreshLevel()
    {
        level = null;
        zone = LevelLoader.GetZoneDetails(zoneKey);
		if (zone != null)
		{
			int difficultyIndex = (int)AccountManager.Instance.Difficulty;
			if(overrideDifficulty != AccountManager.LevelDifficulty.MAX_DIFF)
			{
			    difficultyIndex = (int)overrideDifficulty;
			}
			
			string diffKey = AccountManager.DiffKeys[difficultyIndex];
			level = LevelLoader.GetLevelDetailsByKey(zone, levelKey + diffKey);
		}
		
		// ContainsKey stops a second node that resolves to the same level from queuing it again.
		if (level != null && overlayPrefab != null && overlay2d == null && !overlayQueue.ContainsKey(level))
		{
		    overlayQueue.Add(level, this);
		    if (overlayQueue.Count == 1 || levelMetaLoader == null)
		    {
		        levelMetaLoader = this;
		        StartCoroutine(CreateOverlays());
		    }
		}
    }

    /// <summary>
    /// Creates one overlay per frame. Each pass waits a frame, takes the first entry in the queue's
    /// sorted order, instantiates and parents the overlay, refreshes that node, then removes the
    /// entry. The loop ends once the queue is empty, so a later entry needs a new start from
    /// RefreshLevel or OnEnable.
    /// </summary>
    private static IEnumerator CreateOverlays()
    {
        while (overlayQueue.Count > 0)
        {
            yield return null;

            LevelDetails level = null;
            LevelMeta levelMeta = null;
            foreach (KeyValuePair<LevelDetails, LevelMeta> kvp in overlayQueue)
            {
                level = kvp.Key;
                levelMeta = kvp.Value;
                break;
            }

            levelMeta.overlay2d = Instantiate(levelMeta.overlayPrefab) as MapNodeOverlay;
            levelMeta.overlay2d.LevelMeta = levelMeta;
            // SetParent with worldPositionStays false keeps these values as the local position, so
            // the overlay starts 10000 units along x from the overlay parent.
            levelMeta.overlay2d.transform.position = new Vector3(10000f, 0f, 0f);
            levelMeta.overlay2d.transform.SetParent(MenuMapUI.Instance.overlayParent, false);
            levelMeta.overlay2d.name = "MapNodeOverlay_" + levelMeta.level.levelNum;
            // This refresh now reaches the new overlay's star display, which was skipped while
            // overlay2d was null.
            levelMeta.RefreshDisplays();

            overlayQueue.Remove(level);
        }
    }

    /// <summary>
    /// Gives up the loader role so the next queuing node can claim it, unsubscribes from difficulty
    /// changes, destroys this node's overlay and empties the whole shared queue.
    /// </summary>
    private void OnDestroy()
    {
        if (this == levelMetaLoader)
        {
            levelMetaLoader = null;
        }
        if (AccountManager.Instance != null)
        {
            AccountManager.Instance.OnGameDifficultyChanged -= GameDifficultyHandler;
        }

        if (overlay2d != null)
        {
            Destroy(overlay2d.gameObject);
        }
		
		overlayQueue.Clear();
    }

    /// <summary>
    /// Unlike RefreshDisplays, this runs every display update even when no level matches the new
    /// difficulty; levelStatus is then null, so the countdown is hidden. Centering on an unplayed
    /// level is requested.
    /// </summary>
    private void GameDifficultyHandler(AccountManager.LevelDifficulty diff)
    {
        RefreshLevel();
        levelStatus = (level != null) ? AccountManager.Instance.GetLevelStatusForLevel(level.key) : null;

        UpdateProgressDisplay(true);
        UpdateStarDisplay();
        UpdateCountdownDisplay();
        UpdateStockDisplay();
    }

    /// <summary>
    /// When no level resolves, nothing beyond RefreshLevel happens, so the displays keep their
    /// previous state.
    /// </summary>
    public void RefreshDisplays()
    {
        RefreshLevel();
        if (level != null)
        {
            levelStatus = AccountManager.Instance.GetLevelStatusForLevel(level.key);
            UpdateProgressDisplay();
            UpdateStarDisplay();
            UpdateCountdownDisplay();
            UpdateStockDisplay();
        }
    }

    /// <summary>
    /// Runs once, because it removes its own callback, then refreshes with unplayed-level
    /// centering. If the LevelDb static data is not loaded yet, it waits for OnDataLoaded to
    /// refresh again.
    /// </summary>
    private void OnAccountLoaded()
    {
        RefreshLevel();
        AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
        if (level != null)
        {
            levelStatus = AccountManager.Instance.GetLevelStatusForLevel(level.key);
        }

        UpdateProgressDisplay(true);
        UpdateStarDisplay();
        UpdateCountdownDisplay();
        UpdateStockDisplay();

        if (!StaticDataManager.IsDataLoaded("LevelDb"))
        {
            // wait for additional data to load
            StaticDataManager.OnDataLoaded -= OnDataLoaded;
            StaticDataManager.OnDataLoaded += OnDataLoaded;
        }
    }

    protected void OnDataLoaded()
    {
        // Unsubscribing first makes this refresh happen once per wait.
        StaticDataManager.OnDataLoaded -= OnDataLoaded;
        RefreshDisplays();
    }

    /// <summary>
    /// Returns an AvailabilityCode as an int. playerScore and played are filled before any check,
    /// so callers get them whatever the result. Checks run in a fixed order and the first failure
    /// wins: a level that is both out of stock and short on stamina reports OutOfStock.
    /// </summary>
    public static int CheckLevelAvailability(LevelDetails level, out int playerScore, out bool played, int arduousnessLevel = -1)
    {
        playerScore = AccountManager.Instance.GetScoreForLevel(level.key);
        played = AccountManager.Instance.HasUserPlayedLevel(level.key);
        Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(level.key);

        // handle prereqKey
        string prereqKey = level.prereqKey;
        LevelDetails.ArduousnessEntry entry;
        if (level.TryGetArduousnessEntryByIndex(arduousnessLevel, out entry))
        {
            // The override is taken even when empty, which leaves the level with no prerequisite.
            prereqKey = entry.overridePrereqKey;
        }

        bool prereqKeyIsNone = string.IsNullOrEmpty(prereqKey);

        if (!prereqKeyIsNone)
        {
            LevelDetails prereqLevel = LevelLoader.GetLevelDetailsByKey(prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
            if (prereqLevel != null)
            {
                Level.LevelStatus prereqLevelStatus = AccountManager.Instance.GetLevelStatusForLevel(prereqKey);
                // A prerequisite counts as done when its status exists and either it is replayable
                // with a score of 0 or more, or it is non-replayable with stock 0. Example: a
                // non-replayable prerequisite with inStockCount 1 gives PrereqNotMet. A
                // prerequisite key with no level definition is ignored.
                if (prereqLevelStatus == null || (prereqLevel.replayable ? prereqLevelStatus.score < 0 : prereqLevelStatus.inStockCount > 0))
                {
                    return (int)AvailabilityCode.PrereqNotMet;
                }
            }
        }

        System.DateTime timeRemaining;
        // timerComplete stays false without a status, but the delay check below also needs a
        // status, so a level with no status is never OnDelay.
        bool timerComplete = false;
        if (status != null)
        {
            timerComplete = status.GetLevelStatusInfo(level, out timeRemaining);
        }

        if (!level.replayable)
        {
            // A non-replayable level closes only once it has been played and its stock is used up.
            if (played && status != null && status.inStockCount == 0)
            {
                return (int)AvailabilityCode.NotReplayable;
            }
        }

        // Stock matters only for levels with a positive restock delay; stock 0 or below then gives
        // OutOfStock before the play-delay timer is looked at.
        if (status != null && level.restockDelay.TotalSeconds > 0 && status.inStockCount <= 0)
        {
            return (int)AvailabilityCode.OutOfStock;
        }
        else if (level.playDelay.TotalSeconds > 0 && status != null && !timerComplete)
        {
            return (int)AvailabilityCode.OnDelay;
        }

        // normal needs to be beat to play elite
        if (level.difficulty == AccountManager.LevelDifficulty.ELITE)
        {
            // The normal key is the elite key with every "Elite" removed; that level must be
            // completed by the same rule as a prerequisite.
            string normalKey = level.key.Replace("Elite", string.Empty);
            LevelDetails normalLevel = LevelLoader.GetLevelDetailsByKey(normalKey, AccountManager.LevelDifficulty.MAX_DIFF);
            if (normalLevel != null)
            {
                Level.LevelStatus normalLevelStatus = AccountManager.Instance.GetLevelStatusForLevel(normalKey);
                if (normalLevelStatus == null || (normalLevel.replayable ? normalLevelStatus.score < 0 : normalLevelStatus.inStockCount > 0))
                {
                    return (int)AvailabilityCode.EliteNotCompletedNormalLevel;
                }
            }
        }

        if (level.staminaCost > AccountManager.Instance.Stamina)
        {
            return (int)AvailabilityCode.NotEnoughStamina;
        }		
		
		EventManager.DisplayEvent evt = EventManager.GetEventForLevelkey(level.key, false);
        if (evt != null)
        {
            // A level tied to an event is playable only while the event is shown within the
            // early-display window and is inside its time window.
            if (!evt.ShouldDisplay(EventManager.NUM_DAYS_TO_DISPLAY_EVENT_EARLY) || !evt.IsInTimeWindow())
            {
                return (int)AvailabilityCode.EventNotActive;
            }
        }
		
		RelayManager.RelayInstance relay = RelayManager.GetRelayForLevelKey(level.key);
		if (relay != null && !relay.ActiveToday())
		{
			return (int)AvailabilityCode.RelayNotActive;
		}

        return (int)AvailabilityCode.Available;
        
    }

    /// <summary>
    /// Recomputes availability, then paints the building, hero building, ring and connector
    /// renderers, sets the challenge flags and may center the map. The local available holds the
    /// code; the field keeps only whether it equals Available.
    /// </summary>
    private void UpdateProgressDisplay(bool centerIfUnplayed = false)
    {
        if (level == null)
        {
            return;
        }
        else
        {
            opponentPlayed = false;
            int playerScore;
            bool played;
            int available = CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
            this.available = (available == (int)AvailabilityCode.Available);
            int opponentScore = -1;
            // Outside challenge mode, opponentScore stays -1 and opponentPlayed stays false.
            if (AccountManager.Instance.ChallengeMode)
            {
                // Get challenger score
                opponentScore = AccountManager.Instance.GetChallengerScoreForLevel(level.key);
                opponentPlayed = opponentScore >= 0;

            }

            if (buildingRenderers != null)
            {
                foreach (MeshRenderer renderer in buildingRenderers)
                {
                    SetLevelRendererMaterial(renderer, played, available, opponentPlayed, buildingLockedMaterial, buildingUnplayedMaterial, buildingPlayedMaterial);
                }
            }

            if (heroBuildingRenderers != null)
            {
                foreach (MeshRenderer renderer in heroBuildingRenderers)
                {
                    SetLevelRendererMaterial(renderer, played, available, opponentPlayed, heroBuildingLockedMaterial, heroBuildingUnplayedMaterial, heroBuildingPlayedMaterial);
                }
            }

            SetLevelRendererMaterial(ringRenderer, played, available, opponentPlayed, ringLockedMaterial, ringUnplayedMaterial, ringPlayedMaterial);

            if (connectorRenderer != null)
            {
                SetLevelRendererMaterial(connectorRenderer, played, available, opponentPlayed, connectorLockedMaterial, connectorUnplayedMaterial, connectorPlayedMaterial);
            }

            if (playerFlag != null && opponentFlag != null)
            {
                // In challenge mode with either side played, the higher score gets the flag and a
                // tie goes to the player. Example: player 120 against opponent 150 shows the
                // opponent flag.
                if (AccountManager.Instance.ChallengeMode && (played || opponentPlayed))
                {
                    if (playerScore < opponentScore)
                    {
                        // second flag
                        playerFlag.SetActive(false);
                        opponentFlag.SetActive(true);
                    }
                    else
                    {
                        // first flag
                        playerFlag.SetActive(true);
                        opponentFlag.SetActive(false);
                    }
                }
                else
                {
                    // no flag
                    playerFlag.SetActive(false);
                    opponentFlag.SetActive(false);
                }
            }

            // center on the target node
            if (!string.IsNullOrEmpty(forceCenterOnNodeKey))
            {
                if (level.key == forceCenterOnNodeKey)
                {
                    MenuMapUI.Instance.CenterOnNode(transform, true, false);
                    Invoke("ClearForceCenterOnNodeKey", 0.1f);
                }
            }
            else if (centerIfUnplayed && (available == (int)AvailabilityCode.Available || available == (int)AvailabilityCode.NotEnoughStamina))
            {
                // Centers on a node that could be played, or is blocked only by stamina, when it
                // has not been played or its score is negative.
                if (!played || playerScore < 0)
                {
                    MenuMapUI.Instance.CenterOnNode(transform, false, false);
                }
            }
        }
    }

    private void ClearForceCenterOnNodeKey()
    {
        forceCenterOnNodeKey = string.Empty;
    }

    /// <summary>
    /// Played always wins. Otherwise Available and NotEnoughStamina both get the unplayed material,
    /// so a stamina shortage never looks locked, and every other code gets the locked material. A
    /// null renderer is skipped.
    /// </summary>
    private void SetLevelRendererMaterial(MeshRenderer renderer, bool played, int availabilityReason, bool opponentPlayed, Material lockedMaterial, Material unplayedMaterial, Material playedMaterial)
    {
        if (renderer != null)
        {
            if (played)
            {
                renderer.sharedMaterial = playedMaterial;
            }
            else if (availabilityReason == (int)AvailabilityCode.Available || availabilityReason == (int)AvailabilityCode.NotEnoughStamina)
            {
                renderer.sharedMaterial = unplayedMaterial;
            }
            else
            {
                renderer.sharedMaterial = lockedMaterial;
            }
        }
    }

    private void UpdateStarDisplay()
    {
        if (overlay2d != null)
        {
            overlay2d.UpdateStarDisplay();
        }
    }

    /// <summary>
    /// Without a level status the timer counts as complete and the text is hidden.
    /// GetLevelStatusInfo yields an end time, and the shown value is that time minus the account's
    /// offset UTC now.
    /// </summary>
    public void UpdateCountdownDisplay()
    {
        bool timerComplete = true;
        string timerStr = "00:00:00";
        if (levelStatus != null)
        {
            System.DateTime timeRemaining;
            timerComplete = levelStatus.GetLevelStatusInfo(level, out timeRemaining);

            if (!timerComplete)
            {
                timerStr = (timeRemaining - AccountManager.Instance.UTCNowWithOffset()).ToTimeString();
            }
        }

        if (countdownText != null)
        {
            countdownText.text = timerStr;

            countdownText.gameObject.SetActive(!timerComplete);
        }

        if (countdownUIText != null)
        {
            countdownUIText.text = timerStr;

            countdownUIText.gameObject.SetActive(!timerComplete);
        }
    }

    /// <summary>
    /// Shows remaining stock over restockCount: inStockCount 1 with restockCount 3 gives "1/3", and
    /// with no status the level shows full, "3/3". The text is visible only for replayable levels
    /// with a restock or play delay whose prerequisite is met.
    /// </summary>
    public void UpdateStockDisplay()
    {
        if (stockText != null && level != null)
        {
            int remainingStock = level.restockCount;
            if (levelStatus != null)
            {
                int stockCount = levelStatus.inStockCount;
                stockText.text = stockCount.ToString() + "/" + remainingStock.ToString();
            }
            else
            {
                stockText.text = remainingStock.ToString() + "/" + remainingStock.ToString();
            }

            int playerScore;
            bool played;
            int available = CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
            this.available = (available == (int)AvailabilityCode.Available);
            if (level.replayable && ((level.restockDelay.TotalSeconds > 0) || (level.playDelay.TotalSeconds > 0)))
            {
                if (available != (int)AvailabilityCode.PrereqNotMet)
                {
                    stockText.gameObject.SetActive(true);
                }
                else
                {
                    stockText.gameObject.SetActive(false);
                }
            }
            else
            {
                stockText.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Re-resolves the level for the current difficulty and refreshes the available field before
    /// loading. opponentPlayed is not recomputed here, so the challenge-mode gate uses the value
    /// from the last progress update.
    /// </summary>
    public void CheckAndLoadLevel()
    {
        RefreshLevel();
        int playerScore;
        bool played;
        int available = CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
        this.available = (available == (int)AvailabilityCode.Available);

        this.LoadLevel();
    }

    public static void ShowNotAvailableReason(int availabilityReason, LevelDetails level, int arduousnessLevel = -1)
    {
        MenuUIManager.Instance.ShowMsgBox(GetNotAvailableReason(availabilityReason, level, arduousnessLevel));
    }

    /// <summary>
    /// Maps a code to a localized message; codes without their own case (Available, EventNotActive,
    /// RelayNotActive, NotReady) get the default message. The prerequisite case repeats the
    /// arduousness override from CheckLevelAvailability, and uses the name "Unknown" when the
    /// prerequisite level is not found.
    /// </summary>
    public static string GetNotAvailableReason(int availabilityReason, LevelDetails level, int arduousnessLevel = -1)
    {
        string report = string.Empty;

		switch (availabilityReason)
        {
            case (int)AvailabilityCode.PrereqNotMet:
                {
                    string prereqBuildingName = "Unknown";

                    // handle prereqKey
                    string prereqKey = level.prereqKey;
                    LevelDetails.ArduousnessEntry entry;
                    if (level.TryGetArduousnessEntryByIndex(arduousnessLevel, out entry))
                    {
                        prereqKey = entry.overridePrereqKey;
                    }

                    LevelDetails prereqLevel = LevelLoader.GetLevelDetailsByKey(prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
                    if (prereqLevel != null)
                    {
                        prereqBuildingName = prereqLevel.displayName;
                    }
                    report = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_mission_locked_prior_detail", "This mission is locked until mission: {0} is completed.", prereqBuildingName);
                    break;
                }
            case (int)AvailabilityCode.NotReplayable:
                {
                    report = LocalizationManager.Instance.GetLocalizedString("msg_mission_replayable");
                    break;
                }
            case (int)AvailabilityCode.OutOfStock:
                {
                    // The formatted message takes the level's restockCount as its argument.
                    report = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_mission_times_day", string.Empty, level.restockCount.ToString());
                    break;
                }
            case (int)AvailabilityCode.OnDelay:
                {
                    report = LocalizationManager.Instance.GetLocalizedString("msg_mission_again");
                    break;
                }
            case (int)AvailabilityCode.EliteNotCompletedNormalLevel:
                {
                    report = LocalizationManager.Instance.GetLocalizedString("msg_mission_locked_normal", "This mission cannot be played on elite mode, until the normal version is completed.");
                    break;
                }
            case (int)AvailabilityCode.NotEnoughStamina:
                {
                    report = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_not_stamina_play", string.Empty, level.displayName);
                    break;
                }
            default:
                {
                    report = LocalizationManager.Instance.GetLocalizedString("msg_mission_now");
                    break;
                }
        }

        return report;
    }

    public void LoadLevel()
    {
        if (AccountManager.Instance.ChallengeMode && !opponentPlayed)
        {
            // Dont play levels not played by the opponent
            return;
        }

        LevelMeta.LoadLevel(level, this);
    }

    /// <summary>
    /// Does nothing unless the account is loaded. With any OnLevelMetaLoadLevel subscriber, every
    /// code except NotReplayable goes to the subscribers, locked levels included. Otherwise a
    /// playable level is loaded with the selected character, while a refused level logs an
    /// analytics error type and shows the reason.
    /// </summary>
    public static void LoadLevel(LevelDetails level, LevelMeta meta = null)
    {
        int playerScore;
        bool played;
        int available = CheckLevelAvailability(level, out playerScore, out played, AccountManager.Instance.Arduousness);
        bool levelCanPlay = available == (int)AvailabilityCode.Available;

        LevelLoader.ZoneDetails zone = LevelLoader.GetZoneDetailsFromLevel(level);

        if (AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
        {
            if (available != (int)AvailabilityCode.NotReplayable && onLevelMetaLoadLevel != null)
            {
                // So LevelMetaLoaderListener s can handle the callback
                onLevelMetaLoadLevel(level, zone);
            }
            else
            {
                if (levelCanPlay)
                {
                    // A false result from LevelLoader.LoadLevel is reported to the player as a
                    // stamina failure.
                    if (!LevelLoader.LoadLevel(zone, level, CharacterManager.Instance.SelectedCharacter))
                    {
                        // failed to load
                        MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_not_stamina_play", string.Empty, level.displayName));
                        Analytics.LogAnalytic("Errors"
                                , "Type", "StaminaFailed"
                            );
                    }
                }
                else
                {
                    // play not available
                    switch (available)
                    {
                        case (int)AvailabilityCode.PrereqNotMet:
                            {
                                Analytics.LogAnalytic("Errors"
                                    , "Type", "PlayLockedFailed"
                                );
                                break;
                            }
                        case (int)AvailabilityCode.NotReplayable:
                            {
                                Analytics.LogAnalytic("Errors"
                                    , "Type", "NotReplayableFailed"
                                );
                                break;
                            }
                        case (int)AvailabilityCode.OutOfStock:
                            {
                                Analytics.LogAnalytic("Errors"
                                    , "Type", "NoStockFailed"
                                );
                                break;
                            }
                        case (int)AvailabilityCode.OnDelay:
                            {
                                Analytics.LogAnalytic("Errors"
                                    , "Type", "MissionTimerFailed"
                                );
                                break;
                            }
                        default:
                            {
                                Analytics.LogAnalytic("Errors"
                                    , "Type", "MissionUnkownFailed"
                                );
                                break;
                            }
                    }

                    ShowNotAvailableReason(available, level);
                }
            }
        }
    }
}
