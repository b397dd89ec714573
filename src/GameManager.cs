using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The mode manager of the Game scene: one mission session. Start asks LevelLoader to load the
/// level, which comes back through OnLevelLoaded. The state then runs LOADING → COUNTDOWN (once the
/// level is initialized, the player's equipment has spawned and the loading screen's ready button
/// was pressed) → RUNNING → MISSION_COMPLETE (the player reaches a checkpoint of the level's last
/// segment, or a counting-down timer runs out) or GAME_OVER (the player dies with no revive).
/// PAUSED and REVIVE interrupt RUNNING; a paid revive goes back through COUNTDOWN.
/// </summary>
public class GameManager : ModeManager
{
	/// <summary>
	/// The order matters: PlayerController compares states with &gt;= COUNTDOWN.
	/// </summary>
	public enum GameState
	{
		NOT_PLAYING,
		LOADING,
		COUNTDOWN,
		RUNNING,
		PAUSED,
		REVIVE,
		MISSION_COMPLETE,
		GAME_OVER,
	}

	public delegate void GameStateChangedHandler(GameState oldState, GameState newState);
	public delegate void CountdownStartedHandler(float countdownTime);
	public delegate void PlayerLevelSegmentHandler(LevelSegment segment);
	public delegate void OnGameManagerSpawnedHandler();

	public event GameStateChangedHandler OnGameStateChanged;
	public event CountdownStartedHandler OnCountdownStarted;
	public event PlayerLevelSegmentHandler onPlayerEnteredLevelSegment;
	public event PlayerLevelSegmentHandler onPlayerExitedLevelSegment;

	/// <summary>
	/// Seconds of the countdown before RUNNING, counted on unscaled time so a frozen revive still
	/// counts down.
	/// </summary>
	public float countdownDuration = 3.0f;
	/// <summary>
	/// Gem cost of each successive revive; the revive is offered as many times as there are entries.
	/// </summary>
	public int[] payToReviveGemCosts = { 10, 20, 40 };
	/// <summary>
	/// A killed bot adds this times its level (1-based) to BotScore.
	/// </summary>
	public int botScorePerLevel = 10;

	private static GameManager instance;
	public static new GameManager Instance
	{
		get { return instance; }
		// Also sets ModeManager.Instance, so both accessors return this manager.
		private set
		{
			ModeManager.Instance = value;
			instance = value;
		}
	}

	private static OnGameManagerSpawnedHandler onSpawnedCallbacks;

	public Level level { get; private set; }
	public GameState CurrentGameState { get; private set; }
	public GameState OldGameState { get; private set; }

	/// <summary>
	/// Mission clock: counts up from the level's starting time, or down when the level's timer
	/// counts down (endless), and then reaching 0 ends the mission.
	/// </summary>
	public float MissionTimer { get; set; }
	/// <summary>
	/// Game time spent RUNNING.
	/// </summary>
	public float TimeElapsed { get; private set; }
	/// <summary>
	/// Time.time when the mission ended.
	/// </summary>
	public float EndOfMissionTime { get; private set; }
	public float CountdownTime { get; private set; }

	public int BotsKilled { get; private set; }
	public int BotScore { get; private set; }
	public int CheckPointsReached { get; private set; }
	public int ReviveCount { get; private set; }
	public bool NoDamageThisRun { get; set; }
	public bool MissionStatusUpdateInProgress { get; set; }

	public int SwipeCount { get; set; }
	public int LastRoomSwipeCount { get; private set; }
	public float LastRoomTime { get; private set; }
	public int RoomsEntered { get; private set; }
	public int RoomWeights { get; private set; }
	/// <summary>
	/// Real time and frames spent in the current furthest room, for its frame rate.
	/// </summary>
	public float RoomFrameTimes { get; private set; }
	public int RoomFrameCount { get; private set; }
	public LevelSegment FurtherestRoomReached { get; private set; }

	public int PayToReviveGemCost
	{
		get
		{
			if (payToReviveGemCosts == null || payToReviveGemCosts.Length == 0)
			{
				return 0;
			}
			return payToReviveGemCosts[Mathf.Min(ReviveCount, payToReviveGemCosts.Length - 1)];
		}
	}

	private Dictionary<Team, List<EntityControllerBase>> teams = new Dictionary<Team, List<EntityControllerBase>>();
	private bool levelInitialized;
	private bool equipmentSpawned;
	private bool missionStarted;
	private GameState stateBeforePause;
	private int furthestRoomBotKills;
	private int furthestRoomBotScore;

	protected override void Awake()
	{
		base.Awake();
		Instance = this;
		CurrentGameState = GameState.NOT_PLAYING;
		OldGameState = GameState.NOT_PLAYING;
		NoDamageThisRun = true;

		Checkpoint.OnCheckpointEnterEvent -= OnCheckpointEnter;
		Checkpoint.OnCheckpointEnterEvent += OnCheckpointEnter;

		if (onSpawnedCallbacks != null)
		{
			onSpawnedCallbacks();
		}

		Autorun autorun = FindObjectOfType<Autorun>();
		if (autorun != null)
		{
			autorun.NewGameManager(this);
		}
	}

	private void Start()
	{
		ChangeState(GameState.LOADING);
		LevelLoader.OnGameSceneLoaded();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Checkpoint.OnCheckpointEnterEvent -= OnCheckpointEnter;
		if (CurrentGameState == GameState.PAUSED)
		{
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.GamePlay);
		}
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// The callback runs now if a GameManager exists, and again whenever one spawns, until it is
	/// removed.
	/// </summary>
	public static void AddOnSpawnedCallback(OnGameManagerSpawnedHandler callback)
	{
		onSpawnedCallbacks -= callback;
		onSpawnedCallbacks += callback;
		if (instance != null)
		{
			callback();
		}
	}

	public static void RemoveOnSpawnedCallback(OnGameManagerSpawnedHandler callback)
	{
		onSpawnedCallbacks -= callback;
	}

	/// <summary>
	/// Replaying is offered for a replayable level played normally, not in challenge or replay
	/// mode.
	/// </summary>
	public static bool ShowReplayButton()
	{
		LevelDetails details = LevelLoader.Level;
		if (details == null || !details.replayable)
		{
			return false;
		}
		return AccountManager.Instance == null || (!AccountManager.Instance.ChallengeMode && !AccountManager.Instance.ReplayMode);
	}

	/// <summary>
	/// Called by LevelLoader once the level prefab is instantiated and initialized.
	/// </summary>
	public void OnLevelLoaded(Level loadedLevel)
	{
		level = loadedLevel;
		levelInitialized = false;
		MissionTimer = Mathf.Max(0.0f, level.StartingTime);
		level.AddLevelInitializedCallback(OnLevelInitialized);
		if (level.Player != null)
		{
			level.Player.OnPlayerInitialized -= OnPlayerInitialized;
			level.Player.OnPlayerInitialized += OnPlayerInitialized;
		}
	}

	private void OnLevelInitialized(Level initializedLevel)
	{
		levelInitialized = true;
	}

	private void OnPlayerInitialized(PlayerController player)
	{
		if (Player == player)
		{
			return;
		}
		if (Player != null)
		{
			Player.onBeforeDied -= OnPlayerBeforeDied;
			Player.onDied -= OnPlayerDied;
		}
		player.onBeforeDied -= OnPlayerBeforeDied;
		player.onBeforeDied += OnPlayerBeforeDied;
		player.onDied -= OnPlayerDied;
		player.onDied += OnPlayerDied;
		PlayerSpawned(player);
	}

	/// <summary>
	/// Called by the player when its equipment has spawned; the countdown waits for it.
	/// </summary>
	public void OnPlayerEquipmentSpawned()
	{
		equipmentSpawned = true;
	}

	private void Update()
	{
		switch (CurrentGameState)
		{
			case GameState.LOADING:
				if (levelInitialized && equipmentSpawned &&
					(LoadingScreenGame.Instance == null || LoadingScreenGame.Instance.playerReady))
				{
					StartCountdown();
				}
				break;

			case GameState.COUNTDOWN:
				CountdownTime -= Time.unscaledDeltaTime;
				if (CountdownTime <= 0.0f)
				{
					CountdownTime = 0.0f;
					// The revive freeze ends with the countdown.
					TimeScaleManager.ClearTimeScale(TimeScaleGroup.PayToRevive);
					ChangeState(GameState.RUNNING);
				}
				break;

			case GameState.RUNNING:
				UpdateRunning();
				break;
		}
	}

	private void UpdateRunning()
	{
		float deltaTime = Time.deltaTime;
		TimeElapsed += deltaTime;
		RoomFrameTimes += Time.unscaledDeltaTime;
		RoomFrameCount++;

		if (TimerCountsDown())
		{
			MissionTimer -= deltaTime;
			if (MissionTimer <= 0.0f)
			{
				MissionTimer = 0.0f;
				MissionComplete();
			}
		}
		else
		{
			MissionTimer += deltaTime;
		}
	}

	private bool TimerCountsDown()
	{
		if (level == null)
		{
			return false;
		}
		LevelDetails details = level.LevelDetails;
		return level.GameMode == GameMode.ENDLESS_DASHER || (details != null && details.timerCountsDown);
	}

	private void StartCountdown()
	{
		if (!missionStarted)
		{
			missionStarted = true;
			// The player stands at the spawn point the level gave it, in its first room.
			if (Player != null)
			{
				Player.Spawn(true, false);
			}
			if (AccountManager.Instance != null && LevelLoader.Zone != null && LevelLoader.Level != null)
			{
				AccountManager.Instance.MissionStart(LevelLoader.Zone, LevelLoader.Level);
			}
		}

		CountdownTime = countdownDuration;
		ChangeState(GameState.COUNTDOWN);
		if (OnCountdownStarted != null)
		{
			OnCountdownStarted(CountdownTime);
		}
	}

	private void ChangeState(GameState newState)
	{
		OldGameState = CurrentGameState;
		CurrentGameState = newState;
		if (OnGameStateChanged != null)
		{
			OnGameStateChanged(OldGameState, newState);
		}
	}

	private bool IsMissionOver
	{
		get { return CurrentGameState == GameState.MISSION_COMPLETE || CurrentGameState == GameState.GAME_OVER; }
	}

	/// <summary>
	/// Pauses a countdown or a running game; other states are left alone.
	/// </summary>
	public void PauseGame()
	{
		if (CurrentGameState == GameState.RUNNING || CurrentGameState == GameState.COUNTDOWN)
		{
			stateBeforePause = CurrentGameState;
			TimeScaleManager.SetTimeScale(0.0f, TimeScaleGroup.GamePlay);
			ChangeState(GameState.PAUSED);
		}
	}

	public void UnpauseGame()
	{
		if (CurrentGameState == GameState.PAUSED)
		{
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.GamePlay);
			ChangeState(stateBeforePause);
		}
	}

	/// <summary>
	/// The player is about to die. While running, with a revive left and outside the tutorial,
	/// the death is held back (true) and the pay-to-revive window is offered instead.
	/// </summary>
	private bool OnPlayerBeforeDied(EntityController controller)
	{
		if (CurrentGameState != GameState.RUNNING || TutorialManager.IsInTutorial() ||
			payToReviveGemCosts == null || ReviveCount >= payToReviveGemCosts.Length ||
			UIStateManager.Instance == null)
		{
			return false;
		}
		ChangeState(GameState.REVIVE);
		UIStateManager.Instance.PushWindow("Game", "PayToRevive");
		return true;
	}

	/// <summary>
	/// The revive was paid: the player comes back and the game counts down again.
	/// </summary>
	public void OnPlayerRevive()
	{
		if (CurrentGameState != GameState.REVIVE)
		{
			return;
		}
		ReviveCount++;
		if (Player != null)
		{
			Player.OnRevive();
		}
		StartCountdown();
	}

	private void OnPlayerDied(EntityController controller)
	{
		if (!IsMissionOver)
		{
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.PayToRevive);
			GameOver();
		}
	}

	/// <summary>
	/// Ends the mission as won: the server is told (with the ghost of this run), the player slows
	/// into the victory pose, and the state becomes MISSION_COMPLETE.
	/// </summary>
	private void MissionComplete()
	{
		if (IsMissionOver)
		{
			return;
		}
		EndOfMissionTime = Time.time;

		if (Player != null && !Player.IsDead && Player.animController != null && Player.JetPackBasic != null && Player.JetPackSuper != null)
		{
			Player.TriggerVictoryMode();
		}

		// Analytics first, so its queued entry goes out with the mission request.
		if (Player != null && Level.Instance != null)
		{
			Analytics.LogMissionComplete();
		}
		if (AccountManager.Instance != null && level != null && level.LevelAffectsPlayerScore && LevelLoader.Zone != null && LevelLoader.Level != null)
		{
			NetMovement netMoves = null;
			string ghostData = null;
			if (level.LevelReplayGhostEnabled && Player != null && !AccountManager.Instance.ReplayMode)
			{
				netMoves = Player.GetComponent<NetMovement>();
				if (netMoves != null)
				{
					ghostData = netMoves.SerializeMovementStream();
				}
			}
			bool newRecord = AccountManager.Instance.MissionComplete(AccountManager.Instance.Difficulty, level, LevelLoader.Zone, LevelLoader.Level, ghostData);
			// The best run is kept as this level's own ghost.
			if (newRecord && ghostData != null)
			{
				netMoves.WriteMovementReplay(ghostData, level.SelfGhostModeFilename());
			}
		}
		ChangeState(GameState.MISSION_COMPLETE);
	}

	private void GameOver()
	{
		EndOfMissionTime = Time.time;

		if (Player != null && Level.Instance != null)
		{
			Analytics.LogMissionFail();
		}
		if (AccountManager.Instance != null && LevelLoader.Zone != null && LevelLoader.Level != null)
		{
			AccountManager.Instance.MissionFail(LevelLoader.Zone, LevelLoader.Level);
		}

		ChangeState(GameState.GAME_OVER);
	}

	/// <summary>
	/// Counts the checkpoint. One in the level's last segment completes the mission.
	/// </summary>
	private void OnCheckpointEnter(GameObject checkpointObject, float timeGain)
	{
		if (CurrentGameState != GameState.RUNNING)
		{
			return;
		}
		CheckPointsReached++;

		LevelSegment segment = checkpointObject.GetComponentInParent<LevelSegment>();
		if (segment != null && IsFinalSegment(segment))
		{
			MissionComplete();
		}
	}

	/// <summary>
	/// The campaign's last named segment, or one of the endless level's end segments.
	/// </summary>
	private bool IsFinalSegment(LevelSegment segment)
	{
		string segmentName = SceneUtils.RemoveInstanceArtifactsFromName(segment.name);
		LevelCampaign campaign = level as LevelCampaign;
		if (campaign != null)
		{
			string[] names = campaign.levelSegmentNames;
			return names != null && names.Length > 0 &&
				segmentName == Level.GetMergedLevelSegmentName(names[names.Length - 1]);
		}
		LevelEndless endless = level as LevelEndless;
		if (endless != null)
		{
			return IsNamedSegment(segmentName, endless.rightEndSegmentNames) ||
				IsNamedSegment(segmentName, endless.upEndSegmentNames) ||
				IsNamedSegment(segmentName, endless.downEndSegmentNames);
		}
		return false;
	}

	private static bool IsNamedSegment(string segmentName, string[] names)
	{
		if (names != null)
		{
			foreach (string name in names)
			{
				if (segmentName == Level.GetMergedLevelSegmentName(name))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The player moved between camera volumes. Crossing into another level segment is reported to
	/// the segment listeners, and the first entry of a segment further on makes it the furthest
	/// room: the previous one is logged as completed and the room statistics start again.
	/// </summary>
	protected override void OnPlayerCameraVolumeChanged(CameraVolume oldCamVol, CameraVolume newCamVol)
	{
		LevelSegment oldSegment = oldCamVol != null ? oldCamVol.GetComponentInParent<LevelSegment>() : null;
		LevelSegment newSegment = newCamVol != null ? newCamVol.GetComponentInParent<LevelSegment>() : null;
		if (oldSegment == newSegment)
		{
			return;
		}
		if (oldSegment != null && onPlayerExitedLevelSegment != null)
		{
			onPlayerExitedLevelSegment(oldSegment);
		}
		if (newSegment == null)
		{
			return;
		}
		if (onPlayerEnteredLevelSegment != null)
		{
			onPlayerEnteredLevelSegment(newSegment);
		}

		if (IsFurtherThanFurthestRoom(newSegment))
		{
			if (FurtherestRoomReached != null && Player != null && Level.Instance != null)
			{
				Analytics.LogRoomCompleted(FurtherestRoomReached);
			}
			LastRoomSwipeCount = SwipeCount;
			LastRoomTime = TimeElapsed;
			RoomFrameTimes = 0.0f;
			RoomFrameCount = 0;
			RoomsEntered++;
			RoomWeights += newSegment.weight;
			FurtherestRoomReached = newSegment;
			furthestRoomBotKills = 0;
			furthestRoomBotScore = 0;
		}
	}

	private bool IsFurtherThanFurthestRoom(LevelSegment segment)
	{
		if (FurtherestRoomReached == null)
		{
			return true;
		}
		if (Level.Instance == null)
		{
			return false;
		}
		// A furthest room that was unloaded gives -1, so any loaded segment is further.
		return Level.Instance.FindLevelSegmentIndex(segment) > Level.Instance.FindLevelSegmentIndex(FurtherestRoomReached);
	}

	/// <summary>
	/// The furthest room is played again after a revive, so its kills no longer count.
	/// </summary>
	public void ResetFurtherestRoomBotKills()
	{
		BotsKilled -= furthestRoomBotKills;
		BotScore -= furthestRoomBotScore;
		furthestRoomBotKills = 0;
		furthestRoomBotScore = 0;
	}

	public void AddEntityToTeam(EntityControllerBase entity, Team team)
	{
		List<EntityControllerBase> members;
		if (!teams.TryGetValue(team, out members))
		{
			members = new List<EntityControllerBase>();
			teams[team] = members;
		}
		if (!members.Contains(entity))
		{
			members.Add(entity);
		}

		// A bot is counted when it dies. EntityController takes it off its team just before
		// onDied runs, so the handler stays attached.
		EntityController controller = entity as EntityController;
		if (team == Team.BOT && controller != null)
		{
			controller.onDied -= OnBotDied;
			controller.onDied += OnBotDied;
		}
	}

	public void RemoveEntityFromTeam(EntityControllerBase entity)
	{
		foreach (List<EntityControllerBase> members in teams.Values)
		{
			members.Remove(entity);
		}
	}

	public List<EntityControllerBase> GetEntitiesOnTeam(Team team)
	{
		List<EntityControllerBase> members;
		if (teams.TryGetValue(team, out members))
		{
			// Entities that were destroyed without dying are dropped here.
			members.RemoveAll(member => member == null);
		}
		return members;
	}

	private void OnBotDied(EntityController controller)
	{
		NPCController bot = controller as NPCController;
		if (bot == null || !bot.countsAsBotKill || IsMissionOver)
		{
			return;
		}
		int score = botScorePerLevel * (1 + (bot.Stats != null ? bot.Stats.level : 0));
		BotsKilled++;
		BotScore += score;
		furthestRoomBotKills++;
		furthestRoomBotScore += score;
	}

	/// <summary>
	/// Hides the object now and destroys it a frame later.
	/// </summary>
	public IEnumerator DisableAndDestroyGameObjectDelayed(GameObject target)
	{
		target.SetActive(false);
		yield return null;
		if (target != null)
		{
			Destroy(target);
		}
	}
}
