/*
 * Keeps the level database and runs every scene change between menu and missions. LoadLevelDb
 * parses a JSON static-data file into zones of LevelDetails once, and waits on
 * StaticDataManager.OnDataReady if the file isn't available yet. LoadLevel checks stamina and
 * replay status, stores the chosen Zone, Level and Character in static properties, and then starts
 * a coroutine on AccountManager that waits for tutorials and server replies before it loads the
 * Loading scene. Once Loading is active, OnLoadingSceneLoaded goes to Game when Level is set and
 * to Menu when it is null. OnGameSceneLoaded then instantiates the level prefab. LoadMenu and
 * ReLaunch clear Level, so the same Loading scene leads back to the menu or to Launch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles loading levels, *not* progress in levels.
/// </summary>
public static class LevelLoader
{
    /// <summary>
    /// Resources path of the LevelsList asset; AsyncLoadLevel loads it and searches its entries for
    /// the prefab named by the level details.
    /// </summary>
    public const string levelsListPrefabPath = "Levels/LevelsList";

    /// <summary>
    /// Zones in the order LoadLevelList appended them. ClearLevelDb replaces this list, so a caller
    /// still holding the list returned earlier by Zones keeps seeing the old contents.
    /// </summary>
    private static List<ZoneDetails> zones = new List<ZoneDetails>();
    public static List<ZoneDetails> Zones { get { return zones; } }
    /// <summary>
    /// Zone, Level and Character hold the pending or running selection. LoadLevel sets them, the
    /// scene callbacks read them, and the menu and relaunch paths clear Zone and Level but leave
    /// Character.
    /// </summary>
    public static ZoneDetails Zone { get; private set; }
    public static LevelDetails Level { get; private set; }
    public static CharacterJaltaria Character { get; private set; }

    /// <summary>
    /// Key of the level just left; it is captured before LoadMenuDelayed or ReLaunch sets Level to
    /// null.
    /// </summary>
    public static string LastLevelKey { get; private set; }
    /// <summary>
    /// Outro tutorial to show after leaving a level. The value -1 means none; LoadMenuDelayed sets
    /// it on each return to the menu.
    /// </summary>
    public static int LastLevelEndTutorialId = -1;

    public const string firstZoneKey = "City";
    public const string tutorialLevelKey = "city0";
    public const string firstLevelKey = "city1";

    /// <summary>
    /// One result of GetLevelsWhereItemDrops. Implementing IComparable lets List.Sort order the
    /// results without a separate comparer.
    /// </summary>
    public class LevelDropEntry : IComparable
    {
        public LevelDetails levelDetails;
        public float dropChance;
        public bool fromBots;

        public LevelDropEntry(LevelDetails _levelDetails, float _dropChance, bool _fromBots)
        {
            levelDetails = _levelDetails;
            dropChance = _dropChance;
            fromBots = _fromBots;
        }


        /// <summary>
        /// Orders first by the integer value of the difficulty enum, then by levelNum. For example,
        /// two entries of equal difficulty with levelNum 5 and 3 sort as 3 then 5, and a lower
        /// difficulty value comes first whatever the level numbers are. obj is cast to
        /// LevelDropEntry without a type check.
        /// </summary>
        public int CompareTo(object obj)
        {
            int compareDiff = ((int)this.levelDetails.difficulty).CompareTo((int)((obj as LevelLoader.LevelDropEntry).levelDetails.difficulty));
            if (compareDiff != 0)
                return compareDiff;

            compareDiff = this.levelDetails.levelNum.CompareTo((obj as LevelLoader.LevelDropEntry).levelDetails.levelNum);
            return compareDiff;
        }
    }

    /// <summary>
    /// Memo for GetLevelDetailsByKey(string, difficulty), keyed only by level key. A hit returns
    /// the stored level without looking at the difficulty argument.
    /// </summary>
    private static Dictionary<string, LevelDetails> levelDetailsCache = new Dictionary<string, LevelDetails>();

    /// <summary>
    /// Raised just before the switch to the Loading scene on the level path and the menu path, and
    /// also in ReLaunch before teardown.
    /// </summary>
    public static OnLevel OnStartLoad;
    /// <summary>
    /// Raised in OnGameSceneLoaded before the level prefab starts loading.
    /// </summary>
    public static OnLevel OnStartGameScene;
    /// <summary>
    /// Raised with the scene name right after each SceneManager.LoadScene call here. Unity finishes
    /// a LoadScene on the next frame, so handlers run before the new scene is active.
    /// </summary>
    public static OnScene OnSceneLoaded;

    /// <summary>
    /// True while a level is selected. When it is false, OnLoadingSceneLoaded routes to Menu
    /// instead of Game.
    /// </summary>
    public static bool HasLevelToLoad
    {
        get { return Level != null; }
    }

    /// <summary>
    /// Set by LoadMenuDelayed and ReLaunch; OnMenuSceneLoaded consumes it once.
    /// </summary>
    public static bool NeedsServerUpdate { get; private set; }

    /// <summary>
    /// Re-runs the stored selection, for example for a replay. Level must be non-null, because
    /// LoadLevel reads level.loadingTipIndex before any check.
    /// </summary>
    public static bool LoadLevel()
    {
        return LoadLevel(Zone, Level, Character);
    }

    /// <summary>
    /// Reason text for why the stored level can't start, or null when it can.
    /// </summary>
    public static string GetReplayErrorString()
    {
        return GetLevelErrorString(Level);
    }

    /// <summary>
    /// Applies the same two gates as LoadLevel, in the same order, but returns a localized message
    /// instead of false. A null result means both gates pass.
    /// </summary>
    public static string GetLevelErrorString(LevelDetails level)
    {
        //Check Level DB
        LoadLevelDb();

        // get status 
        Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(level.key);

        // Check to see if the level is ready for this player.
        if (level.staminaCost > AccountManager.Instance.Stamina)
        {
            // Stamina is checked first, so a level that fails both gates reports only the stamina
            // message.
            return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_not_load_stamina", string.Empty, new object[] { level.displayName });
        }
        DateTime timeToWaitTill;
        // A missing status record passes this gate. When GetLevelStatusInfo refuses the level,
        // timeToWaitTill chooses the message: a time still ahead of the server-offset UTC clock
        // gives the wait message, and a past time gives the replayable message.
        if (status != null && !status.GetLevelStatusInfo(level, out timeToWaitTill))
        {
            if (timeToWaitTill > AccountManager.Instance.UTCNowWithOffset())
                return LocalizationManager.Instance.GetLocalizedString("msg_mission_again", string.Empty);
            else
                return LocalizationManager.Instance.GetLocalizedString("msg_mission_replayable", string.Empty);
        }
        return null;
    }


    /// <summary>
    /// The selection and loading tip are stored before validation, so even a rejected call leaves
    /// Zone, Level and Character pointing at this level. On success the coroutine runs on
    /// AccountManager's MonoBehaviour, because a static class can't host one, and true is returned
    /// before any scene has changed.
    /// </summary>
    public static bool LoadLevel(ZoneDetails zone, LevelDetails level, CharacterJaltaria character)
    {
        //Check Level DB
        LoadLevelDb();

        Zone = zone;
        Level = level;
        Character = character;

        LaunchLoadingPanel.CurrentTipIndex = level.loadingTipIndex;

        // get status 
        Level.LevelStatus status = AccountManager.Instance.GetLevelStatusForLevel(level.key);

        // Check to see if the level is ready for this player.
        if (level.staminaCost > AccountManager.Instance.Stamina)
        {
            // Returns false without a reason; GetLevelErrorString produces the text for the same
            // checks.
            return false;
        }
        DateTime timeToWaitTill;
        if (status != null && !status.GetLevelStatusInfo(level, out timeToWaitTill))
        {
            return false;
        }

        // Cleared only after both gates pass, right before the delayed load begins.
        NPCController.ClearDeadlyBotCache();

        AccountManager.Instance.StartCoroutine(LoadLevelDelayed(zone, level, character));
        return true;
    }

    /// <summary>
    /// Shows the level's intro tutorial if it hasn't been shown yet, then polls once per frame
    /// until no tutorial is running and no client requests are pending. Only after that does it
    /// swap scenes.
    /// </summary>
    private static IEnumerator LoadLevelDelayed(ZoneDetails zone, LevelDetails level, CharacterJaltaria character)
    {
        // Start any needed tutorials
        if (level != null && level.startTutorialId >= 0)
        {
            // This local is always false here, so a tutorial that was already shown is never
            // replayed.
            bool forceTutorial = false;
            // Show tutorial
            if (!TutorialManager.HasTutorialShown(level.startTutorialId) || forceTutorial)
            {
                // Lets any tutorial that is already running finish before this one starts.
                while (TutorialManager.IsInTutorial())
                {
                    yield return null;
                }

                TutorialManager.ShowTutorialIfNeeded(level.startTutorialId, null, forceTutorial);
            }
        }

        // Also covers the tutorial just started and outstanding server replies, so the scene swap
        // doesn't cut them off. A missing ClientRequests instance counts as nothing pending.
        while (TutorialManager.IsInTutorial() || (ClientRequests.Instance != null && ClientRequests.Instance.IsWaitingOnResponses()))
        {
            yield return null;
        }

        LoadLevelInternal(zone, level, character);
    }

    /// <summary>
    /// Logs the mission start and notifies listeners. It then tears down animations, the menu stack
    /// and the level and master bundles before loading Loading. Because Level is still set,
    /// OnLoadingSceneLoaded continues on to Game. Always returns true.
    /// </summary>
    private static bool LoadLevelInternal(ZoneDetails zone, LevelDetails level, CharacterJaltaria character)
    {
        Analytics.LogMissionStart(level, character);

        if (OnStartLoad != null)
        {
            OnStartLoad();
        }

        KillAnims();
        MenuUIBase.ClearMenuStack();
        BundleLoader.DumpAssetBundles(new BundleType[] { BundleType.Level, BundleType.Master });
        SceneManager.LoadScene("Loading");

        if (OnSceneLoaded != null)
            OnSceneLoaded("Loading");

        return true;
    }

    /// <summary>
    /// Walks zones and levels in load order and returns the first endTutorialId of a level that has
    /// a status record with score &gt;= 0 and an unshown tutorial. Returns -1 if there is none or
    /// if AccountManager is missing.
    /// </summary>
    public static int FindMissingOutroTutorials()
    {// Check if we have a tutorial that hasn't been shown yet for a level we've completed.
        if (AccountManager.Instance == null)
        {
            return -1;
        }

        foreach (ZoneDetails zd in Zones)
        {
            foreach (LevelDetails level in zd.levels)
            {
                if (level.endTutorialId >= 0)
                {
                    Level.LevelStatus levelStatus = AccountManager.Instance.GetLevelStatusForLevel(level.key);
                    // A score of 0 or more counts as the level having been completed at least
                    // once.
                    if (levelStatus != null && levelStatus.score >= 0 && !TutorialManager.HasTutorialShown(level.endTutorialId))
                    {
                        return level.endTutorialId;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Starts the return to the menu with no delay. Pass true so the menu runs a server update
    /// after it loads.
    /// </summary>
    public static void LoadMenu(bool needsServerUpdate = false)
    {
        AccountManager.Instance.StartCoroutine(LoadMenuDelayed(needsServerUpdate, 0f));
    }

    /// <summary>
    /// The 0.5 s default delay applies only when a caller starts this coroutine itself, because
    /// LoadMenu passes 0.
    /// </summary>
    public static IEnumerator LoadMenuDelayed(bool needsServerUpdate = false, float delay = 0.5f)
    {
        // Lets wait to let anything clean up itself
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // Store the key off first, since we're going to wipe the level out (but leave the zone), but we also want the data for our tutorial before it stalls our clean play
        if (Level != null)
        {
            // Read here because Level is set to null near the end of this coroutine.
            LastLevelKey = Level.key;
        }

        // Only an exit from a completed mission picks an outro tutorial: first the level's own
        // endTutorialId, and if it has none, any outro missed on an earlier completed level. Every
        // other exit resets the id to -1.
        if (Level != null && GameManager.Instance != null && GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE)
        {
            LastLevelEndTutorialId = Level.endTutorialId;
            
            // if (not found) && (player did complete this level at least once)
            if (LastLevelEndTutorialId < 0)
            {
                LastLevelEndTutorialId = FindMissingOutroTutorials();
            }

        }
        else
        {
            LastLevelEndTutorialId = -1;
        }


        // Both modes are reset so the menu starts in normal play.
        AccountManager.Instance.ChallengeMode = false;
        AccountManager.Instance.ReplayMode = false;
        LevelLoader.NeedsServerUpdate = needsServerUpdate;

        //Check Level DB
        LoadLevelDb();

        // Same teardown as the level path, except that the menu stack is not cleared here.
        KillAnims();
        BundleLoader.DumpAssetBundles(new BundleType[] { BundleType.Level, BundleType.Master });

        // If we have a tutorial just loaded, start it, and wait for it to complete before continuing.
        if (LastLevelEndTutorialId >= 0)
        {
            // Always false, as in LoadLevelDelayed, so a tutorial already shown is skipped.
            bool forceTutorial = false;
            // Show tutorial
            if (!TutorialManager.HasTutorialShown(LastLevelEndTutorialId) || forceTutorial)
            {
                while (TutorialManager.IsInTutorial())
                {
                    yield return null;
                }

                TutorialManager.ShowTutorialIfNeeded(LastLevelEndTutorialId, null, forceTutorial);
            }

            // This wait for tutorials and server replies runs only when an outro tutorial id was
            // pending.
            while (TutorialManager.IsInTutorial() || (ClientRequests.Instance != null && ClientRequests.Instance.IsWaitingOnResponses()))
            {
                yield return null;
            }
        }

        // Clearing Level is what sends OnLoadingSceneLoaded to Menu rather than Game. Character
        // keeps its last value.
        LevelLoader.Zone = null;
        LevelLoader.Level = null;
        if (LevelLoader.OnStartLoad != null)
        {
            LevelLoader.OnStartLoad();
        }

        SceneManager.LoadScene("Loading");

        if (LevelLoader.OnSceneLoaded != null)
            LevelLoader.OnSceneLoaded("Loading");
    }

    /// <summary>
    /// Stops every Animation and then every Animator found, destroying each one's whole GameObject.
    /// DestroyImmediate removes objects during the call, so the second search no longer finds
    /// Animators whose objects went in the first pass.
    /// </summary>
    public static void KillAnims()
    {
        Animation[] anims = UnityEngine.Object.FindObjectsOfType<Animation>();

        foreach (Animation anim in anims)
        {
            // Skips entries that have already been destroyed during this loop, for example the
            // child of an object destroyed earlier; Unity's null comparison reports destroyed
            // objects as null.
            if (anim != null)
            {
                Animator animator = anim.gameObject.GetComponent<Animator>();
                // An Animator on the same object is stopped too before the object is destroyed.
                if (animator != null)
                    animator.Stop();
                anim.Stop();
                UnityEngine.Object.DestroyImmediate(anim.gameObject);
            }
        }

        Animator[] animators = UnityEngine.Object.FindObjectsOfType<Animator>();
        foreach (Animator anim in animators)
        {
            if (anim != null)
            {
                anim.Stop();
                UnityEngine.Object.DestroyImmediate(anim.gameObject);
            }
        }
    }

    /// <summary>
    /// Restarts the game in place. It clears the selection, destroys the menus and manager
    /// singletons, resets static data stores, forces a garbage collection and loads the Launch
    /// scene. NeedsServerUpdate is set so the next menu load refreshes from the server.
    /// </summary>
    public static void ReLaunch()
    {
        // Store the key off first, since we're going to wipe the level out (but leave the zone), but we also want the data for our tutorial before it stalls our clean play
        if (LevelLoader.Level != null)
        {
            LevelLoader.LastLevelKey = LevelLoader.Level.key;
        }

        // Every singleton is null-checked because a relaunch can happen while some managers are
        // already gone.
        if (AccountManager.Instance != null)
        {
            AccountManager.Instance.ChallengeMode = false;
            AccountManager.Instance.ReplayMode = false;
        }
        LevelLoader.NeedsServerUpdate = true;
        LevelLoader.Zone = null;
        LevelLoader.Level = null;
        if (LevelLoader.OnStartLoad != null)
        {
            LevelLoader.OnStartLoad();
        }

        // Wipe all of the menus.
        if (MenuUIManager.Instance != null)
        {
            // Only the menus in the manager's menusToInit list are destroyed.
            foreach (MenuUIBase menu in MenuUIManager.Instance.menusToInit)
            {
                if (menu != null && menu.gameObject != null)
                {
                    UnityEngine.Object.DestroyImmediate(menu.gameObject);
                }
            }
        }

        if (UIStateManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(UIStateManager.Instance.gameObject);
        }

        if (AccountManager.Instance != null)
        {
            // Destroying AccountManager also stops any coroutines it hosts, such as
            // LoadLevelDelayed or LoadMenuDelayed. Nothing later in this method uses it.
            UnityEngine.Object.DestroyImmediate(AccountManager.Instance.gameObject);
        }

        if (CharacterManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(CharacterManager.Instance.gameObject);
        }

        if (InventoryManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(InventoryManager.Instance.gameObject);
        }

        if (StoreManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(StoreManager.Instance.gameObject);
        }

        if (InAppPurchaseManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(InAppPurchaseManager.Instance.gameObject);
        }

        if (VendorManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(VendorManager.Instance.gameObject);
        }

        if (LocalizationManager.Instance != null)
        {
            UnityEngine.Object.DestroyImmediate(LocalizationManager.Instance.gameObject);
        }

        // Empties zones and the key cache so the next LoadLevelDb parses again; the other static
        // stores reset through their own OnRelaunch hooks.
        ClearLevelDb();
        BotDatabase.OnRelaunch();
        LootItem.OnRelaunch();
        GlobalEquipManager.OnRelaunch();
        BundleLoader.OnRelaunch();
        LootChest.OnRelaunch();
        AsyncAssetRequest.OnRelaunch();
        WindowDB.OnRelaunch();
        WidgetDB.OnRelaunch();
        StaticDataManager.OnRelaunch();

        // Collect Garbage
        System.GC.Collect();

        // Load the Launch scene.
        SceneManager.LoadScene("Launch");

        if (LevelLoader.OnSceneLoaded != null)
            LevelLoader.OnSceneLoaded("Launch");
    }

    /// <summary>
    /// Called once the Loading scene is in place and routes by Level. With a level set, it counts
    /// the mission for this run, turns on that level's mission events and loads Game. Otherwise it
    /// turns mission events off and loads Menu.
    /// </summary>
    public static void OnLoadingSceneLoaded()
    {
        if (Level != null)
        {
            // Increment the level count
            AccountManager.Instance.MissionCountThisRun++;

            EventManager.ActivateMissionEvents(Level.key, null);
            SceneManager.LoadScene("Game");
            if (OnSceneLoaded != null)
                OnSceneLoaded("Game");
            return;
        }
        else
        {
            EventManager.DeactivateMissionEvents();
            SceneManager.LoadScene("Menu");
            if (OnSceneLoaded != null)
                OnSceneLoaded("Menu");
            return;
        }
    }

    /// <summary>
    /// Runs the deferred server update once. The flag is then cleared so later menu loads skip the
    /// update.
    /// </summary>
    public static void OnMenuSceneLoaded()
    {
        if (NeedsServerUpdate)
        {
            AccountManager.Instance.DoServerUpdate();
            NeedsServerUpdate = false;
        }
    }

    /// <summary>
    /// Does nothing when Level is null. Otherwise the scene must contain a GameManager, because
    /// FindObjectOfType's result is used without a null check to host AsyncLoadLevel.
    /// </summary>
    public static void OnGameSceneLoaded()
    {
        if (Level != null)
        {
            if (OnStartGameScene != null)
            {
                OnStartGameScene();
            }

            GameManager gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
            gameManager.StartCoroutine(AsyncLoadLevel(Zone, Level));
        }
    }

    /// <summary>
    /// Loads the LevelsList asset asynchronously, instantiates it, and then instantiates every
    /// entry whose name equals prefabName. Each copy receives its details and character before Init
    /// and is passed to GameManager.
    /// </summary>
    private static IEnumerator AsyncLoadLevel(ZoneDetails zone, LevelDetails levelDetails)
    {
        // Makes sure the database is parsed before levelDetails is used.
        LoadLevelDb();

        if (levelDetails == null)
            yield break; // We don't have a level details.  Stop.

        ResourceRequest request = Resources.LoadAsync<LevelsList>(levelsListPrefabPath);
        yield return request;
        // The list asset itself is instantiated before it is searched.
        LevelsList levelsList = UnityEngine.Object.Instantiate(request.asset) as LevelsList;

        bool foundLevel = false;

        foreach (Level levelPrefab in levelsList.levelsList)
        {
            if (levelPrefab != null && levelPrefab.name == levelDetails.prefabName)
            {
                foundLevel = true;

                Level level = null;
                level = UnityEngine.Object.Instantiate(levelPrefab);
                level.LevelDetails = levelDetails;
                // Character comes from the static property, not from a parameter, so it reflects
                // the most recent LoadLevel call.
                level.character = Character;
                level.Init();

                GameManager.Instance.OnLevelLoaded(level);
            }
        }

        // A missing prefab is only logged, and the Game scene is left with no level.
        if (!foundLevel)
        {
            Debug.LogError("CRITICAL ERROR: Level prefab was not found in the levelsList: "+levelDetails.prefabName);
        }
    }

    /// <summary>
    /// An iterator, so LoadLevelDb runs on the first MoveNext and not at call time. It yields every
    /// level of every zone in load order.
    /// </summary>
    public static IEnumerable<LevelDetails> GetAllLevelNames()
    {
        LoadLevelDb();

        foreach (ZoneDetails zone in zones)
        {
            foreach (LevelDetails lvlD in zone.levels)
            {
                yield return lvlD;
            }
        }
    }



    /// <summary>
    /// Set true at the start of LoadLevelDb, before any data is parsed. This keeps repeated calls
    /// during the wait for StaticDataManager from subscribing again or reparsing.
    /// </summary>
    public static bool levelDbLoaded = false;
    /// <summary>
    /// Scratch state for the column-array format: the column names found in the file and, for each
    /// standard column, its position in the file. Both arrays are set to null after each parse.
    /// </summary>
    public static int fileColumCount = 0;
    public static string[] fileColumns = null;
    public static int[] fileColumnMapping = null;
    /// <summary>
    /// Canonical column order. Position i matches columnKeys value i, so
    /// fileColumnMapping[(int)columnKeys.X] gives X's position in the file. For example, if the
    /// file lists "levelNum" third, then fileColumnMapping[1] is 2.
    /// </summary>
    public static string[] standardLevelColumns = { "key", "levelNum", "prereqKey", "nameKey", "prefab", "type", "starBotKillPercent", "starTimeRequirement",
        "staminaCost", "playDelay", "restockCount", "restockDelay", "Level", "lootTubeLootTable", "startingTime", "botCount"};

    /// <summary>
    /// Each value equals the position of the matching name in standardLevelColumns.
    /// </summary>
    public enum columnKeys
    {
        KEY = 0,
        LEVELNUM = 1,
        PREREQKEY = 2,
        NAMEKEY = 3,
        PREFAB = 4,
        TYPE = 5,
        STARBOTKILL = 6,
        STARTIMEREQ = 7,
        STAMINACOST = 8,
        PLAYDELAY = 9,
        RESTOCKCOUNT = 10,
        RESTOCKDELAY = 11,
        LEVEL = 12,
        LOOTTUBETABLE = 13,
        STARTINGTIME = 14,
        BOTCOUNT = 15

    }

    /// <summary>
    /// Resets the parse state so the next LoadLevelDb call reads the file again.
    /// </summary>
    public static void ClearLevelDb()
    {
        zones = new List<ZoneDetails>();
        levelDetailsCache = new Dictionary<string, LevelDetails>();
        levelDbLoaded = false;
    }
    /// <summary>
    /// Loads the data lazily and only once. If the file isn't available yet, it registers a
    /// callback and returns with zones still empty, so callers in the meantime find no levels. The
    /// remove-then-add pair keeps the callback registered at most once.
    /// </summary>
    public static void LoadLevelDb()
    {
        if (levelDbLoaded == true)
            return;

        levelDbLoaded = true;
        string fileData = StaticDataManager.LoadDataFile("LevelDb.json");

        if (fileData == null)
        {
            StaticDataManager.OnDataReady -= LoadLevelDbCallback;
            StaticDataManager.OnDataReady += LoadLevelDbCallback;
        }
        else
        {
            LoadLevelDbFromString(fileData);
        }
    }

    /// <summary>
    /// Unsubscribes first so one ready notification causes only one parse.
    /// </summary>
    public static void LoadLevelDbCallback()
    {
        StaticDataManager.OnDataReady -= LoadLevelDbCallback;

        LoadLevelDbFromString(StaticDataManager.LoadDataFile("LevelDb.json"));
    }

    /// <summary>
    /// Appends to the existing zones rather than replacing them. An optional root array
    /// "standardLevelColumns" sets the positional layout. Each root field is then passed to
    /// LoadLevelList with its "Levels" field and the zone name taken from the key.
    /// </summary>
    public static void LoadLevelDbFromString(string fileData)
    {
        JSONObject J = new JSONObject(fileData, false);
        if (J == null)
            return;

        //First check if there is a columns array
        JSONObject column = J.GetField("standardLevelColumns");
        // A column mapping is built only when the field exists and is an array; without it,
        // entries must use named fields.
        if (column && column.type == JSONObject.Type.ARRAY)
        {
            fileColumCount = column.list.Count;
            fileColumns = new string[fileColumCount];
            fileColumnMapping = new int[fileColumCount];

            for (int i = 0; i < column.list.Count; ++i)
            {
                fileColumns[i] = JsonUtils.ConvertToString(column.list[i]);
            }

            // For each standard column, searches the file's names linearly and takes the first
            // match. If any standard column is absent, the mapping is discarded and an error is
            // logged.
            for (int j = 0; j < standardLevelColumns.Length; ++j)
            {
                fileColumnMapping[j] = -1;
                for (int i = 0; i < fileColumCount; ++i)
                {
                    if (standardLevelColumns[j] == fileColumns[i])
                    {
                        fileColumnMapping[j] = i;
                        break;
                    }
                }

                if (fileColumnMapping[j] == -1)
                {
                    fileColumns = null;
                    fileColumnMapping = null;
                    Debug.LogError("Encountered LevelDb with StandardLevelColumns, and they were missing some of the basic columns.");
                    break;
                }
            }
        }

        for (var i = 0; i < J.list.Count; i++)
        {
            string zoneKey = J.keys[i];
            JSONObject zoneValue = J.list[i];

            // A missing LevelCount yields 0, which turns off the count check in LoadLevelList.
            int levelCount = JsonUtils.GetFieldIntFromJSON(zoneValue, "LevelCount", 0);

            JSONObject levels = zoneValue.GetField("Levels");
            LoadLevelList(levels, zoneKey, levelCount);
        }

        // The mapping is discarded after this parse, so only this parse's LoadLevelList calls see
        // it.
        fileColumns = null;
        fileColumnMapping = null;

        StaticDataManager.SetDataLoadedFlag("LevelDb", true);
    }

    /// <summary>
    /// Reads an object that maps item-id keys to arrays. A four-value array holds bonusNeeded,
    /// cumulativeChance, chanceOfNot and isKeyLoot in that order. A two-value array holds
    /// chanceOfNot as a whole percent, then isKeyLoot. Entries of any other shape are skipped, and
    /// a key that isn't an integer makes int.Parse throw. Returns null when the input isn't an
    /// object.
    /// </summary>
    public static Dictionary<int, LootTable.LootResultStats> LoadStats(JSONObject lootStats)
    {
        //If the field isn't an object or is null, returned a null dictionary, otherwise inilialize the dictionary.
        if (lootStats == null || lootStats.type != JSONObject.Type.OBJECT)
        {
            return null;
        }
        

        Dictionary<int, LootTable.LootResultStats> stats = new Dictionary<int, LootTable.LootResultStats>();

        //Loop through the the fields and grab the item id and values
        for (int i = 0; i < lootStats.Count; i++)
        {
            int itemId = int.Parse(lootStats.keys[i]);
            JSONObject itemVals = lootStats.list[i];

            //If the field isn't an array of 4 or 2 values, we can't use the data.
            if (itemVals.type != JSONObject.Type.ARRAY)
            {
                continue;
            }                

            if (itemVals.Count != 4 && itemVals.Count != 2)
            {
                continue;
            }                


            //Add the item to the dictiionary and add the stats, making sure get the correct values from the JSON
            stats[itemId] = new LootTable.LootResultStats(itemId);

            if (itemVals.list.Count == 4)
            {
                stats[itemId].bonusNeeded = JsonUtils.ConvertToInteger(itemVals.list[0]);
                stats[itemId].cumulativeChance = JsonUtils.ConvertToFloat(itemVals.list[1]);
                stats[itemId].chanceOfNot = JsonUtils.ConvertToFloat(itemVals.list[2]);
                stats[itemId].isKeyLoot = JsonUtils.ConvertToBool(itemVals.list[3]);
            }
            else if (itemVals.list.Count == 2)
            {
                // Converts a percent to a fraction: 25 becomes a chanceOfNot of 0.25, which
                // GetLevelsWhereItemDrops reports as a 0.75 drop chance.
                stats[itemId].chanceOfNot = 0.01f * JsonUtils.ConvertToInteger(itemVals.list[0]);
                stats[itemId].isKeyLoot = JsonUtils.ConvertToBool(itemVals.list[1]);

            }
        }

        return stats;
    }

    /// <summary>
    /// Adds override entries to levels that are already known, looking each one up by key at any
    /// difficulty (MAX_DIFF), so lookups can go through the key cache. Bad entries are logged and
    /// skipped, and the remaining entries are still processed.
    /// </summary>
    public static void LoadDifficulties(JSONObject diffData)
    {
        if (diffData == null || diffData.type != JSONObject.Type.ARRAY)
        {
            Debug.LogError("ERROR in LoadDifficulties: null or invalid difficulty data!");
            return;
        }

        for (int i = 0; i < diffData.Count; i++)
        {
            JSONObject entry = diffData.list[i];

            if (entry.type == JSONObject.Type.OBJECT)
            {
                string key = JsonUtils.GetFieldStringFromJSON(entry, "key");
                LevelDetails level = GetLevelDetailsByKey(key, AccountManager.LevelDifficulty.MAX_DIFF);
                if (level != null)
                {
                    LevelDetails.ArduousnessEntry diffEntry = new LevelDetails.ArduousnessEntry();
                    diffEntry.overrideBotLevel = JsonUtils.GetFieldIntFromJSON(entry, "Level");
                    diffEntry.overridePrereqKey = JsonUtils.GetFieldStringFromJSON(entry, "prereqKey");
                    diffEntry.overrideLootTubeLootTable = JsonUtils.GetFieldStringFromJSON(entry, "lootTubeLootTable");
                    diffEntry.overrideCheckpointBonusBotLevel = JsonUtils.GetFieldIntFromJSON(entry, "checkpointBonusBotLevel");

                    level.AddArduousnessEntryAndSort(diffEntry);
                }
                else
                {
                    Debug.LogError("ERROR in LoadDifficulties: diff entry level key not found!");
                }
            }
            else
            {
                Debug.LogError("ERROR in LoadDifficulties: diff entry not of object type!");
            }
        }
    }

    /// <summary>
    /// Builds LevelDetails from one zone's Levels array and appends a ZoneDetails only if at least
    /// one level parsed. The base fields come either from a positional "Columns" array, read
    /// through fileColumnMapping, or from named fields. Everything after the base fields is always
    /// read by name from the entry object.
    /// </summary>
    public static void LoadLevelList(JSONObject levels, string zoneName, int checkCount = 0)
    {
        if (levels == null || levels.type != JSONObject.Type.ARRAY)
            return;

        List<LevelDetails> levelList = new List<LevelDetails>();

        for (int i = 0; i < levels.Count; i++)
        {
            JSONObject levelEntry = levels.list[i];
            if (levelEntry.type == JSONObject.Type.OBJECT)
            {
                LevelDetails level = null;
                string key = null;
                string nameKey = null;
                string prefab = null;

                //Check if there is a Columns list and use it if possible
                JSONObject columnEntries = levelEntry.GetField("Columns");
                // The positional path relies on fileColumnMapping having been built from this same
                // file by LoadLevelDbFromString.
                if (columnEntries != null)
                {
                    key = JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[(int)columnKeys.KEY]]);
                    nameKey = JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[(int)columnKeys.NAMEKEY]]);
                    prefab = JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[(int)columnKeys.PREFAB]]);

                    if (nameKey != null && prefab != null && key != null)
                    {
                        level = new LevelDetails();

                        level.key = key;
                        level.levelNum = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.LEVELNUM]]);
                        level.prereqKey = JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[(int)columnKeys.PREREQKEY]]);
                        level.nameKey = nameKey;
                        level.prefabName = prefab;
                        try
                        {
                            // Parsing is case-insensitive and a missing value defaults to
                            // "CAMPAIGN". An unknown name throws and falls back to CAMPAIGN.
                            level.levelType = (AccountManager.LevelType)System.Enum.Parse(typeof(AccountManager.LevelType), JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[(int)columnKeys.TYPE]], "CAMPAIGN"), true);
                        }
                        catch (Exception)
                        {
                            level.levelType = AccountManager.LevelType.CAMPAIGN;
                        }

                        level.botCount = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.BOTCOUNT]], 0);
                        level.starBotKillPercent = JsonUtils.ConvertToFloat(columnEntries.list[fileColumnMapping[(int)columnKeys.STARBOTKILL]]);
                        level.starTimeRequirement = JsonUtils.ConvertToFloat(columnEntries.list[fileColumnMapping[(int)columnKeys.STARTIMEREQ]]);
                        // Positions 12, 13 and 14 are columnKeys.LEVEL, LOOTTUBETABLE and
                        // STARTINGTIME.
                        level.botLevel = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[12]]);
                        level.staminaCost = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.STAMINACOST]]);
                        // The value is in minutes, because the TimeSpan arguments are hours,
                        // minutes and seconds; for example, 90 becomes 1 h 30 m.
                        level.playDelay = new System.TimeSpan(0, JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.PLAYDELAY]]), 0);
                        level.restockCount = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.RESTOCKCOUNT]]);
                        int restockDelayInMinutes = JsonUtils.ConvertToInteger(columnEntries.list[fileColumnMapping[(int)columnKeys.RESTOCKDELAY]]);
                        // A negative delay leaves restockDelay at the value LevelDetails starts
                        // with.
                        if (restockDelayInMinutes >= 0)
                        {
                            level.restockDelay = new System.TimeSpan(0, restockDelayInMinutes, 0);
                        }

                        level.lootTubeLootTable = JsonUtils.ConvertToString(columnEntries.list[fileColumnMapping[13]], "Loot1");
                        level.startingTime = JsonUtils.ConvertToFloat(columnEntries.list[fileColumnMapping[14]]);
                    }
                }
                else
                {
                    key = JsonUtils.GetFieldStringFromJSON(levelEntry, "key");
                    nameKey = JsonUtils.GetFieldStringFromJSON(levelEntry, "nameKey");
                    prefab = JsonUtils.GetFieldStringFromJSON(levelEntry, "prefab");

                    if (nameKey != null && prefab != null && key != null)
                    {
                        level = new LevelDetails();

                        level.key = key;
                        level.levelNum = JsonUtils.GetFieldIntFromJSON(levelEntry, "levelNum");
                        level.prereqKey = JsonUtils.GetFieldStringFromJSON(levelEntry, "prereqKey");
                        level.nameKey = nameKey;
                        level.prefabName = prefab;
                        try
                        {
                            level.levelType = (AccountManager.LevelType)System.Enum.Parse(typeof(AccountManager.LevelType), JsonUtils.GetFieldStringFromJSON(levelEntry, "type", "CAMPAIGN"), true);
                        }
                        catch (Exception)
                        {
                            level.levelType = AccountManager.LevelType.CAMPAIGN;
                        }

                        level.botCount = JsonUtils.GetFieldIntFromJSON(levelEntry, "botCount");
                        level.starBotKillPercent = JsonUtils.GetFieldFloatFromJSON(levelEntry, "starBotKillPercent");
                        level.starTimeRequirement = JsonUtils.GetFieldFloatFromJSON(levelEntry, "starTimeRequirement");
                        level.botLevel = JsonUtils.GetFieldIntFromJSON(levelEntry, "botLevel");
                        // A "Level" field overrides "botLevel" when present; otherwise the
                        // botLevel value read above is kept.
                        level.botLevel = JsonUtils.GetFieldIntFromJSON(levelEntry, "Level", level.botLevel);
                        level.staminaCost = JsonUtils.GetFieldIntFromJSON(levelEntry, "staminaCost");
                        level.playDelay = new System.TimeSpan(0, JsonUtils.GetFieldIntFromJSON(levelEntry, "playDelay"), 0);
                        level.restockCount = JsonUtils.GetFieldIntFromJSON(levelEntry, "restockCount");
                        int restockDelayInMinutes = JsonUtils.GetFieldIntFromJSON(levelEntry, "restockDelay");
                        if (restockDelayInMinutes >= 0)
                        {
                            level.restockDelay = new System.TimeSpan(0, restockDelayInMinutes, 0);
                        }
                        level.lootTubeLootTable = JsonUtils.GetFieldStringFromJSON(levelEntry, "lootTubeLootTable", "Loot1");
                        level.startingTime = JsonUtils.GetFieldFloatFromJSON(levelEntry, "startingTime");
                    }
                }

                if (level != null)
                {
                    // Difficulty is taken from a case-insensitive substring of the key, and NORMAL
                    // stays when nothing matches. The loop runs from index 2 down to 0, so the
                    // lowest matching index is assigned last and wins. For example, a key
                    // containing both DiffKeys[2] and DiffKeys[0] gets difficulty 0. Empty keys
                    // are skipped because every string contains "".
                    level.difficulty = AccountManager.LevelDifficulty.NORMAL;

                    for (int diffIndex = 2; diffIndex >= 0; diffIndex--)
                    {
                        if (!String.IsNullOrEmpty(AccountManager.DiffKeys[diffIndex]) &&
                            key.ToLower().Contains(AccountManager.DiffKeys[diffIndex].ToLower()))
                        {
                            level.difficulty = (AccountManager.LevelDifficulty)diffIndex;
                        }
                    }

                    level.isDailyMission = JsonUtils.GetFieldBoolFromJSON(levelEntry, "isDailyMission", false);
                    level.isEndless = JsonUtils.GetFieldBoolFromJSON(levelEntry, "isEndless", false);
                    level.timerCountsDown = JsonUtils.GetFieldBoolFromJSON(levelEntry, "timerCountsDown", false);
                    level.replayable = JsonUtils.GetFieldBoolFromJSON(levelEntry, "isReplayable", true);
                    level.isScored = JsonUtils.GetFieldBoolFromJSON(levelEntry, "isScored", true);
                    level.musicIndex = JsonUtils.GetFieldIntFromJSON(levelEntry, "musicIndex", -1);
                    level.fogIndex = JsonUtils.GetFieldIntFromJSON(levelEntry, "fogIndex", -1);
                    // A missing loadingTipIndex becomes -99.
                    level.loadingTipIndex = JsonUtils.GetFieldIntFromJSON(levelEntry, "loadingTipIndex", -99);

                    level.startTutorialId = JsonUtils.GetFieldIntFromJSON(levelEntry, "startTutorialId", -1);
                    level.endTutorialId = JsonUtils.GetFieldIntFromJSON(levelEntry, "endTutorialId", -1);

                    // Deal with checking the checkpoint values.
                    level.checkpointBonusTimeStart = JsonUtils.GetFieldIntFromJSON(levelEntry, "checkpointBonusTimeStart", -1);
                    level.checkpointBonusTimeDecay = JsonUtils.GetFieldIntFromJSON(levelEntry, "checkpointBonusTimeDecay", -1);
                    level.checkpointBonusTimeMin = JsonUtils.GetFieldIntFromJSON(levelEntry, "checkpointBonusTimeMin", -1);
                    level.checkpointBonusBotLevel = JsonUtils.GetFieldIntFromJSON(levelEntry, "checkpointBonusBotLevel", -1);
                    level.maxCheckpoints = JsonUtils.GetFieldIntFromJSON(levelEntry, "maxCheckpoints", -1);

                    JSONObject botStats = JsonUtils.GetFieldWithoutCase(levelEntry, "botStats");
                    if (botStats != null && botStats.type == JSONObject.Type.OBJECT)
                    {
                        level.botStats = new Dictionary<string, int>();
                        for (int s = 0; s < botStats.Count; s++)
                        {
                            level.botStats[botStats.keys[s]] = JsonUtils.ConvertToInteger(botStats.list[s]);
                        }
                    }

                    // Each of these is null when the field is absent or isn't an object.
                    level.lootStats = LevelLoader.LoadStats(JsonUtils.GetFieldWithoutCase(levelEntry, "lootStats"));
                    level.lootTubeStats = LevelLoader.LoadStats(JsonUtils.GetFieldWithoutCase(levelEntry, "lootTubeStats"));

                    // Each selectable entry is inserted with AddArduousnessEntryAndSort, the same
                    // call LoadDifficulties uses.
                    JSONObject difficulties = levelEntry.GetField("selectableArduousnessEntries");

                    if (difficulties != null && difficulties.type == JSONObject.Type.ARRAY)
                    {
                        foreach (JSONObject diffEntry in difficulties.list)
                        {
                            var newEntry = LevelDetails.ArduousnessEntry.FromJSON(diffEntry);

                            level.AddArduousnessEntryAndSort(newEntry);
                        }
                    }

                    levelList.Add(level);
                }
                else
                {
                    Debug.LogError("LoadLevelList: key, prefab, or name was null for zone:"+zoneName);
                }
            }
        }

        // A zone in which no level parsed is not added at all.
        if (levelList.Count > 0)
        {
            // A count mismatch only warns, and the zone is still added with whatever levels did
            // parse.
            if (checkCount != 0 && checkCount != levelList.Count)
            {
                Debug.LogWarning(string.Format("Zone {0} failed to load all its levels.  Expected {1} and found {2}",zoneName, checkCount,levelList.Count));
            }
            int i = zones.Count;
            zones.Add(new ZoneDetails());
            zones[i].name = zoneName;
            zones[i].levelCount = levelList.Count;
            zones[i].levels = levelList;
            zones[i].prefabLookup = new Dictionary<string, int>();

            int j = 0;
            foreach (LevelDetails level in levelList)
            {
                // Maps each prefab name to its index in levels; for a repeated name the last index
                // wins. For example, levels [a, b, a] give a→2 and b→1.
                zones[i].prefabLookup[level.prefabName] = j++;
            }
        }
    }


	#region Helper Functions
	// Quick class to fulfull a dictionary structure.
    public class ZoneDetails
    {
        public string name;
        public int levelCount;
        public List<LevelDetails> levels;
        public Dictionary<string, int> prefabLookup;

        public ZoneDetails() { }

        public override string ToString()
        {
            return "Zone: " + name + " contains " + levelCount + " levels.";
        }
    }

    /// <summary>
    /// Linear search on the exact name; returns null when no zone matches.
    /// </summary>
    public static ZoneDetails GetZoneDetails(string name)
    {
        LoadLevelDb();

        foreach (ZoneDetails zone in zones)
        {
            if (name == zone.name)
            {
                return zone;
            }
        }
        return null;
    }

    /// <summary>
    /// Searches only zones that are already loaded, because LoadLevelDb is not called here.
    /// </summary>
    public static ZoneDetails GetZoneDetailsFromLevel(LevelDetails level)
    {
        foreach (ZoneDetails zone in zones)
        {
            if (zone.levels.Contains(level))
                return zone;
        }
        return null;
    }

    /// <summary>
    /// A null key returns null. A cached key returns at once. Otherwise the first level in zone
    /// order with this key is taken, and its difficulty must match unless MAX_DIFF, the wildcard,
    /// is passed. Only hits are cached, so each miss scans all zones again.
    /// </summary>
    public static LevelDetails GetLevelDetailsByKey(string levelKey, AccountManager.LevelDifficulty difficulty = AccountManager.LevelDifficulty.MAX_DIFF)
    {
        if (levelKey == null)
            return null;

        if (levelDetailsCache.ContainsKey(levelKey))
        {
            return levelDetailsCache[levelKey];
        }

        LoadLevelDb();

        foreach (ZoneDetails zone in zones)
        {
            foreach (LevelDetails level in zone.levels)
            {
                if (level.key == levelKey && (difficulty == AccountManager.LevelDifficulty.MAX_DIFF || level.difficulty == difficulty))
                {
                    // Add can't throw here because the ContainsKey check above returned false for
                    // this key.
                    levelDetailsCache.Add(levelKey, level);
                    return level;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// An unknown zone name hands null on to the ZoneDetails overload.
    /// </summary>
    public static LevelDetails GetLevelDetailsByKey(string zone, string level)
    {
        LoadLevelDb();
        return GetLevelDetailsByKey(GetZoneDetails(zone), level);
    }

    /// <summary>
    /// zone must be non-null, since its levels are enumerated directly.
    /// </summary>
    public static LevelDetails GetLevelDetailsByKey(ZoneDetails zone, string key)
    {
        LoadLevelDb();

        foreach (LevelDetails level in zone.levels)
        {
            if (key == level.key)
            {
                return level;
            }
        }
        return null;
    }

    public static LevelDetails GetLevelDetailsByIndex(string zone, int index)
    {
        LoadLevelDb();
        return GetLevelDetailsByIndex(GetZoneDetails(zone), index);
    }

    /// <summary>
    /// An index outside the list returns null; zone must be non-null.
    /// </summary>
    public static LevelDetails GetLevelDetailsByIndex(ZoneDetails zone, int index)
    {
        LoadLevelDb();

        if (index >= 0 && index < zone.levels.Count)
        {
            return zone.levels[index];
        }
        return null;
    }

    public static LevelDetails GetLevelDetailsByPrefab(string prefabName)
    {
        ZoneDetails zone = null;
        return GetLevelDetailsByPrefab(prefabName, ref zone);
    }

    /// <summary>
    /// Compares names after SceneUtils removes instance artifacts from the prefab name. zoneRef is
    /// written only on a match and otherwise keeps the value passed in.
    /// </summary>
    public static LevelDetails GetLevelDetailsByPrefab(string prefabName, ref ZoneDetails zoneRef)
    {
        LoadLevelDb();
        string prefabWithoutInstanceNumber = SceneUtils.RemoveInstanceArtifactsFromName(prefabName);
        foreach (ZoneDetails zone in zones)
        {
            foreach (LevelDetails level in zone.levels)
            {
                if (prefabWithoutInstanceNumber == level.prefabName)
                {
                    zoneRef = zone;
                    return level;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns an empty string, not null, when the key is unknown.
    /// </summary>
    public static string GetLevelPrefabNameByKey(string levelKey)
    {
        LevelDetails details = GetLevelDetailsByKey(levelKey);
        if (details != null)
        {
            return details.prefabName;
        }
        return String.Empty;
    }

    /// <summary>
    /// For each replayable level whose levelNum isn't -1, looks for itemID first among key-loot
    /// entries in the loot-tube stats and then, if requested and not yet found, in the bot loot
    /// stats. The drop chance is 1 minus chanceOfNot, taking the highest value among matches.
    /// Results are sorted by difficulty and then levelNum.
    /// </summary>
    public static List<LevelDropEntry> GetLevelsWhereItemDrops(int itemID, bool includeBotDrops)
    {
        LoadLevelDb();

        List<LevelDropEntry> result = new List<LevelDropEntry>() { };
        foreach (ZoneDetails zone in zones)
        {
            foreach (LevelDetails level in zone.levels)
            {
                if (!level.replayable || level.levelNum == -1)
                {
                    continue;
                }

                float dropChance = 0f;
                bool found = false;
                if (level.lootTubeStats != null)
                {
                    Dictionary<int, LootTable.LootResultStats> stats = level.lootTubeStats;
                    if (stats != null)
                    {
                        foreach (LootTable.LootResultStats stat in stats.Values)
                        {
                            // Stats for items that InventoryManager can't resolve are ignored.
                            StatItemJaltaria item = InventoryManager.GetItemById(stat.itemId);
                            if (item != null && stat.isKeyLoot)
                            {
                                if (stat.itemId == itemID)
                                {
                                    // For example, a chanceOfNot of 0.25 gives 0.75; a higher
                                    // chance from another matching entry would replace it.
                                    dropChance = Math.Max(dropChance, 1f - stat.chanceOfNot);
                                    found = true;
                                }
                            }
                        }
                    }
                }

                bool fromBots = false;
                // Checked only when the tube stats didn't match, so fromBots = true means the item
                // was found only in bot drops.
                if (includeBotDrops && level.lootStats != null && !found)
                {
                    Dictionary<int, LootTable.LootResultStats> stats = level.lootStats;
                    if (stats != null)
                    {
                        foreach (LootTable.LootResultStats stat in stats.Values)
                        {
                            StatItemJaltaria item = InventoryManager.GetItemById(stat.itemId);
                            if (item != null)
                            {
                                if (stat.itemId == itemID)
                                {
                                    dropChance = Math.Max(dropChance, 1f - stat.chanceOfNot);
                                    found = true;
                                    fromBots = true;
                                }
                            }
                        }
                    }
                }

                if (found)
                {
                    result.Add(new LevelDropEntry(level, dropChance, fromBots));
                }
            }
        }

        result.Sort();
        return result;
    }
	#endregion
}
