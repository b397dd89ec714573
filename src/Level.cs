/*
 * Drives one playable level from spawn to scoring. Start calls Init, which spawns the skybox and
 * the player, sets up a replay or ghost recording, then starts the DoContentLoad coroutine. That
 * coroutine waits for the launch loader, plays or skips an intro animatic, loads asset bundles and
 * the merged door set, lets a subclass spawn the first segments and runs the preload. Only when
 * both the segment flag and the preload flag are set does it place the player at the start segment
 * and fire the registered callback. Camera-volume and checkpoint events then grow and trim
 * loadedSegments, which is ordered front to back. Score and star methods read GameManager and
 * design constants, and the nested status classes store per-level progress as JSON.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Subclasses supply SpawnInitialLevelSegments, the score and hash methods and optional hooks;
/// Instance points at the level that last ran Init.
/// </summary>
public abstract class Level : MonoBehaviour
{
	/// <summary>
	/// Largest list index the player's segment may hold before PlayerEnteredCameraVolume trims the
	/// front of the list; see the worked example there.
	/// </summary>
	public const int initialLevelSegmentCount = 2;
	
	/// <summary>
	/// When non-empty this replaces the zone-derived door set name; null is handled the same as
	/// empty.
	/// </summary>
	public string doorSetOverride = string.Empty;
	
	public string zoneName;
	public int fogIndex;
	public int musicIndex;
	
	public UnityEngine.Transform Skybox { get; protected set; }
	public PlayerController Player { get; protected set; }
	public NetMovement Ghost { get; protected set; }
	
	protected bool initialized = false;
	
	protected List<LevelSegment> loadedSegments = new List<LevelSegment>();
	protected LevelSegmentFactory levelSegmentFactory = null;
	protected DoorSet levelDoorSet = null;
	protected OnLevelInitialized onLevelInitializedCallback = null;
	
	/// <summary>
	/// For zoneName "Forest" with no override this yields "ForestDoorSet", and DoContentLoad then
	/// loads "ForestDoorSet_Merged.prefab".
	/// </summary>
	public string DoorSetName
	{
		get
		{
			if(doorSetOverride != null && doorSetOverride.Length > 0)
				return doorSetOverride;
			else
				return zoneName + (("DoorSet"));
		}
	}
	
	/// <summary>
	/// A negative value in the details means unset, so the serialized fogIndex is used then or when
	/// no details exist; MusicIndex and LoadingTipIndex follow the same rule.
	/// </summary>
	public virtual int FogIndex
	{
		get { LevelDetails ld = LevelDetails; return ld == null || ld.fogIndex < 0 ? fogIndex : ld.fogIndex; }
	}
	
	public virtual int MusicIndex
	{
		get { LevelDetails ld = LevelDetails; return ld == null || ld.musicIndex < 0 ? musicIndex : ld.musicIndex; }
	}
	
	public int LoadingTipIndex
	{
		get { LevelDetails ld = LevelDetails; return ld == null || ld.loadingTipIndex < 0 ? loadingTipIndex : ld.loadingTipIndex; }
	}
	
	/// <summary>
	/// Defaults to CAMPAIGN when no details are found for this level.
	/// </summary>
	public AccountManager.LevelType LevelType
	{
		get { LevelDetails ld = LevelDetails; return ld == null ? AccountManager.LevelType.CAMPAIGN : ld.levelType; }
	}
	
	public virtual GameMode GameMode
	{
		get { return GameMode.CAMPAIGN; }
	}
	
	public virtual float StartingTime
	{
		get { return -1000f; }
	}
	
	/// <summary>
	/// Interstitial levels neither count toward score nor load a replay ghost in Init.
	/// </summary>
	public virtual bool LevelAffectsPlayerScore
	{
		get { return !makeInterstitial; }
	}
	
	public virtual bool LevelReplayGhostEnabled
	{
		get { return !makeInterstitial; }
	}
	
	[HideInInspector]
	public int botSpawnCount = 0;
	
	/// <summary>
	/// Passed to Player.Init; in replay mode Init overwrites it from the replay data when the
	/// stream loads.
	/// </summary>
	[NonSerialized] public CharacterJaltaria character;
	
	[HideInInspector]
	public List<string> requiredAssetBundles = new List<string>();
	
	public UnityEngine.Transform skyboxPrefab;
	public PlayerController playerPrefab;
	public NetMovement ghostPrefab;
	public string introAnimaticPrefabName = string.Empty;
	public bool canSkipIntroAnimatic = true;
	/// <summary>
	/// The -2 default is what LoadingTipIndex returns whenever details are missing or hold a
	/// negative tip index.
	/// </summary>
	public int loadingTipIndex = -2;
	public bool makeInterstitial = false;
	
	
	/// <summary>
	/// Set by Init and cleared in OnDestroy only if it still points at this level.
	/// </summary>
	public static Level Instance { get; protected set; }
	
	/// <summary>
	/// Both flags are reset at the start of DoContentLoad and must be true before
	/// OnLevelInitialized runs; subclasses set the first through OnAllInitialLevelSegmentsSpawned.
	/// </summary>
	protected bool spawningInitialLevelSegmentsFinished = false;
	protected bool levelPreloadFinished = false;
	
	protected LevelDetails levelDetails = null;
	/// <summary>
	/// Looked up lazily by this GameObject's name and cached; a null result is not cached, so each
	/// access repeats the lookup until something is found or a value is assigned.
	/// </summary>
	public LevelDetails LevelDetails
	{
		get
		{
			if(levelDetails == null)
				levelDetails = LevelLoader.GetLevelDetailsByPrefab(this.name);
			return levelDetails;
		}
		set{ levelDetails = value; }
	}
	
	public DoorSet LevelDoorSet
	{
		get{ return levelDoorSet; }
		set{ levelDoorSet = value; }
	}
	
	/// <summary>
	/// Fallbacks without details: bot level 1, bot-kill star at 75 percent, time star requirement
	/// 30, and an empty loot table.
	/// </summary>
	public virtual int BotLevel
	{
		get { LevelDetails ld = LevelDetails; return ld == null ? 1 : ld.effectiveBotLevel; }
	}
	
	public float StarBotKillPercent
	{
		get { LevelDetails ld = LevelDetails; return ld == null ? 75f : ld.starBotKillPercent; }
	}
	
	public float StarTimeRequirement
	{
		get { LevelDetails ld = LevelDetails; return ld == null ? 30f : ld.starTimeRequirement; }
	}
	
	public string LootTubeLootTable
	{
		get { LevelDetails ld = LevelDetails; return ld == null ? string.Empty : ld.effectiveLootTubeLootTable; }
	}
	
	/// <summary>
	/// Idempotent: "A" becomes "A_Merged", while "A_Merged" is returned unchanged.
	/// </summary>
	public static string GetMergedLevelSegmentName(string levelSegmentName)
	{
		if(!levelSegmentName.EndsWith("_Merged"))
			return levelSegmentName + "_Merged";
		else
			return levelSegmentName;
	}
	
	/// <summary>
	/// Challenge mode uses one shared file in persistent data, while self ghosts get one file per
	/// level name.
	/// </summary>
	public static string GetChallengeGhostModeFilename()
	{
		return Application.persistentDataPath + "/VS_GhostStream.ghost";
	}
	
	public static string GetSelfGhostModeFilename(string lvlName)
	{
		return Application.persistentDataPath + "/" + lvlName + "_GhostStream.ghost";
	}
	
	/// <summary>
	/// Uses the literal "NULL" as the level name when no details exist, so all such levels share
	/// one file.
	/// </summary>
	public string SelfGhostModeFilename()
	{
		return Level.GetSelfGhostModeFilename(LevelDetails == null ? "NULL" : LevelDetails.key);
	}
	
	/// <summary>
	/// Chooses the challenge file when AccountManager is in challenge mode, otherwise the per-level
	/// self ghost file; Init uses this path for both replay and ghost loading.
	/// </summary>
	public string GhostModeFilename()
	{
		return AccountManager.Instance.ChallengeMode ?
			Level.GetChallengeGhostModeFilename() :
			Level.GetSelfGhostModeFilename(LevelDetails == null ? "NULL" : LevelDetails.key);
	}
	
	void Start()
	{
		Init();
	}
	
	/// <summary>
	/// Runs once; the initialized guard turns later calls from Start or elsewhere into no-ops.
	/// </summary>
	public virtual void Init()
	{
		if(initialized)
			return;
		
		Instance = this;
		initialized = true;
		
		// The object is activated before spawning so the coroutine started at the end of Init can
		// run.
		gameObject.SetActive(true);
		if(skyboxPrefab != null)
			Skybox = GameObject.Instantiate(skyboxPrefab, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.Transform;
		if(playerPrefab != null)
		{
			// The player is parked far off at (-10000, -10000, -10000) until OnLevelInitialized
			// moves it to the start segment's spawn point.
			Player = GameObject.Instantiate(this.playerPrefab, new Vector3(-10000, -10000, -10000), Quaternion.identity) as PlayerController;
			
			// In replay mode the player gets an AutorunController and a NetMovement, reused from
			// the prefab if present, that reads the recorded stream from GhostModeFilename.
			if(AccountManager.Instance.ReplayMode)
			{
				GameObject playerGO = Player.gameObject;
				AutorunController autorunController = playerGO.AddComponent<AutorunController>();
				NetMovement replayNetMovement = playerGO.GetComponent<NetMovement>();
				if(replayNetMovement == null)
				{
					replayNetMovement = playerGO.AddComponent<NetMovement>();
				}// else exists from Instantiate of PlayerController prefab above...

				string selfGhostModeFilename = GhostModeFilename();
				// An unreadable stream removes the autorun component, deletes the file and falls
				// back to the current character field; otherwise the character comes from
				// ReplayCharacter or, if that is null, from OpponentCharacters indexed by the
				// recorded charId.
				if (!replayNetMovement.DeserializeMovementStream(selfGhostModeFilename)) {
					GameObject.DestroyImmediate(autorunController);
					File.Delete(selfGhostModeFilename);
					Player.Init(this.character); // default player
				} else {
					character = AccountManager.Instance.ReplayCharacter;
					if (character == null) {
						character = AccountManager.Instance.OpponentCharacters[ replayNetMovement.controllerVars.charId ];
					}
					Player.Init( this.character );
					// Player.Init runs first, then the autorun controller is initialized and
					// copies its setup from that player.
					autorunController.Init();
					autorunController.InitFromPlayerController(Player);
				}
			}
			else
			{
				Player.Init(this.character);
			}
		}
		// Both must exist: the skybox gets a SkyBoxController if its prefab lacks one, is parented
		// to the player's camera at zero local offset so it moves with the view, and is handed to
		// the CameraController.
		if(Skybox != null && Player != null)
		{
			SkyBoxController skyBoxController = Skybox.GetComponent<SkyBoxController>();
			if(skyBoxController == null)
				skyBoxController = Skybox.gameObject.AddComponent<SkyBoxController>();
			
			CameraController cameraController = Player.GetComponent<CameraController>();
			if(cameraController != null)
			{ cameraController.Init(); }
			
			Camera cam = Player.GetComponentInChildren<Camera>();
			if(cam != null)
			{
				Skybox.parent = cam.transform;
				Skybox.localPosition = UnityEngine.Vector3.zero;
				Skybox.localRotation = UnityEngine.Quaternion.identity;
				
				CameraController cc = Player.GetComponent<CameraController>();
				if(skyBoxController != null && cc != null)
				{
					cc.SkyBox = skyBoxController;
				}
			}
		}
		// Ghosts load only outside replay mode, with a ghost prefab and LevelReplayGhostEnabled
		// true; if any of these conditions fails, the warning below is logged.
		if(AccountManager.Instance != null && !AccountManager.Instance.ReplayMode
			&& ghostPrefab != null && LevelReplayGhostEnabled )
		{
			string selfGhostModeFilename = GhostModeFilename();
			// For a main-campaign level outside challenge mode with no key-named file, the
			// fallback is a ghost file named after this GameObject.
			if(!File.Exists(selfGhostModeFilename) && !AccountManager.Instance.ChallengeMode
				&& LevelDetails != null && LevelDetails.difficulty == AccountManager.LevelDifficulty.MAIN_CAMPAIGN )
			{
				selfGhostModeFilename = Level.GetSelfGhostModeFilename(this.name);
			}
			if(File.Exists(selfGhostModeFilename))
			{
				Ghost = GameObject.Instantiate(this.ghostPrefab, new Vector3(-10000, -10000, -10000), Quaternion.identity) as NetMovement;
				// A stream that fails to deserialize, or one recorded by a different AccountID
				// outside challenge mode, is destroyed and its file deleted so the next run starts
				// from scratch; only a valid ghost gets its GhostController initialized.
				if (!Ghost.DeserializeMovementStream(selfGhostModeFilename)) {
					GameObject.DestroyImmediate( Ghost.gameObject );
					File.Delete(selfGhostModeFilename);
					Debug.LogWarning("CORRUPT ghost save found at:" + selfGhostModeFilename + " and was deleted!"); // reset and start from scratch
				} else if (!AccountManager.Instance.ChallengeMode && AccountManager.Instance.AccountID != Ghost.controllerVars.accountID ) {
					GameObject.DestroyImmediate( Ghost.gameObject );
					File.Delete(selfGhostModeFilename);
					Debug.LogWarning("Found Ghost file from previous account holder: " + selfGhostModeFilename + " and deleted!");
				} else {
					GhostController ghostController = Ghost.GetComponent<GhostController>();
					ghostController.Init();
				}
			}
		}
		else
		{
			Debug.LogWarning("No ghost prefab found!");
		}
		
		// Content loading continues asynchronously, so Init returns before the level is ready.
		StartCoroutine(DoContentLoad());
	}
	
	/// <summary>
	/// Removes the checkpoint handler that DoContentLoad registered on the static event.
	/// </summary>
	private void OnDestroy()
	{
		Checkpoint.OnCheckpointEnterEvent -= OnCheckpointEnterHandler;
		if(Instance == this)
			Instance = null;
	}
	
	/// <summary>
	/// Step order matters: the door set is assigned before SpawnInitialLevelSegments, the segment
	/// factory exists before any spawn callback, and the checkpoint and game-state handlers attach
	/// only after the preload finishes.
	/// </summary>
	protected IEnumerator DoContentLoad()
	{
		// Waits frame by frame until the launch loading panel is done.
		while(LaunchLoadingPanel.IsLoading)
		{
			yield return null;
		}
		
		if(LoadingScreenGame.Instance != null)
		{
			if(introAnimaticPrefabName.Length > 0)
			{
				bool canSkip = canSkipIntroAnimatic;
				
				// Blocks until the animatic coroutine on the loading screen completes; without an
				// animatic name the loading screen is notified instead.
				yield return LoadingScreenGame.Instance.StartCoroutine(LoadingScreenGame.Instance.PlayIntroAnimatic(introAnimaticPrefabName, canSkip));
			}
			else
			{
				LoadingScreenGame.Instance.NotifyNotPlayingIntroAnimatic();
			}
		}
		
		yield return StartCoroutine(BundleLoader.LoadAssetBundles(zoneName, requiredAssetBundles, BundleType.Level));
		
		BundleLoader bl = new BundleLoader();
		// The merged door set prefab is loaded through the Instance's coroutine runner, and its
		// DoorSet component becomes levelDoorSet.
		yield return Instance.StartCoroutine(bl.LoadAssetFromBundles(DoorSetName + "_Merged.prefab",0.1f));
		levelDoorSet = bl.assetTransform.gameObject.GetComponent<DoorSet>();
		
		spawningInitialLevelSegmentsFinished = false;
		levelPreloadFinished = false;
		levelSegmentFactory = new LevelSegmentFactory();
		// Subclasses may spawn asynchronously; completion is signalled by
		// OnAllInitialLevelSegmentsSpawned, which the loop below waits for.
		SpawnInitialLevelSegments();
		
		yield return StartCoroutine(DoLevelPreload());
		
		// Removing before adding means a repeated load never subscribes the handler twice.
		Checkpoint.OnCheckpointEnterEvent -= OnCheckpointEnterHandler;
		Checkpoint.OnCheckpointEnterEvent += OnCheckpointEnterHandler;
		
		GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
		
		// Waits for both the subclass spawn and the preload before placing the player.
		while(!spawningInitialLevelSegmentsFinished || !levelPreloadFinished)
		{
			yield return null;
		}
		
		OnLevelInitialized();
	}
	
	/// <summary>
	/// Spawns and then despawns the prefabs listed in the level's _Preload prefab through
	/// GameObjectFactory and its pool groups, reporting progress to the loading screen.
	/// </summary>
	protected IEnumerator DoLevelPreload()
	{
		// Without cached details there is no prefab name to preload, so the flag is set and the
		// coroutine ends.
		if(levelDetails == null)
		{
			levelPreloadFinished = true;
			yield break;
		}

		BundleLoader bl = new BundleLoader();
		yield return StartCoroutine(bl.LoadAssetFromBundles(levelDetails.prefabName + "_Preload.prefab",0.1f));
		
		// The loaded asset is instantiated to read its LevelPreloadData; a missing asset skips
		// straight to setting the flag.
		LevelPreloadData levelPreload = (bl.assetTransform != null ? ((Transform)GameObject.Instantiate(bl.assetTransform)).GetComponent<LevelPreloadData>() : null);
		if(levelPreload != null)
		{
			// Each entry counts its spawns plus one despawn pass: entries with counts 3 and 2 give
			// 4 + 3 = 7 steps, and progress is the current step over that total. An empty list
			// leaves the total at zero, and then no division is reached.
			int numPreloadSteps = 0;
			foreach(LevelPreloadData.FactoryPreloadData factoryPreload in levelPreload.factoryPreloadList)
			{
				numPreloadSteps += (factoryPreload.count + 1);
			}
			int currentPreloadStep = 0;
			if(LoadingScreenGame.Instance != null)
				LoadingScreenGame.Instance.UpdateLevelPreloadProgress(0f);
			
			List<UnityEngine.Transform> spawned = new List<UnityEngine.Transform>();
			
			foreach(LevelPreloadData.FactoryPreloadData factoryPreload in levelPreload.factoryPreloadList)
			{
				spawned.Clear();
				
				for(int i = 0;i < factoryPreload.count;i++)
				{
					if(factoryPreload.prefab == null)
					{
						Debug.LogError("factoryPreload.prefab == null");
						continue;
					}
					UnityEngine.Transform spawnedTransform = GameObjectFactory.SpawnGameObject(factoryPreload.prefab,factoryPreload.poolGroup);
					NPCController npc = spawnedTransform.GetComponentInChildren<NPCController>();
					if(npc != null)
					{
						npc.EnableAI(false, false, true);
					}
					spawned.Add(spawnedTransform);
					// One spawn per frame, with progress updated after each.
					yield return null;
					
					currentPreloadStep++;
					if(LoadingScreenGame.Instance != null)
						LoadingScreenGame.Instance.UpdateLevelPreloadProgress((float)currentPreloadStep/(float)numPreloadSteps);
				}
				
				// One more frame passes before every object of this entry goes back to its pool
				// group.
				yield return null;
				
				for(int i = 0;i < spawned.Count;i++)
				{
					GameObjectFactory.DespawnGameObject(spawned[i],factoryPreload.poolGroup);
				}
				
				currentPreloadStep++;
				if(LoadingScreenGame.Instance != null)
					LoadingScreenGame.Instance.UpdateLevelPreloadProgress((float)currentPreloadStep/(float)numPreloadSteps);
				
			}
			
		}
		
		levelPreloadFinished = true;
	}
	
	protected virtual void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
	{
	}
	
	protected virtual void SpawnInitialLevelSegments()
	{
	}
	
	/// <summary>
	/// The first segment is taken where it stands; each later one is moved to the first non-closed
	/// doorway of the current tail and appended.
	/// </summary>
	protected virtual void OnInitialSegmentSpawned(LevelSegment segment, int index)
	{
		if(loadedSegments.Count > 0)
		{
			LevelSegment prevSegment = loadedSegments[loadedSegments.Count-1];
			int firstOpenDoor = GetFirstOpenDoor(prevSegment.doorways);
			PositionSegmentAfter(segment, ref prevSegment.doorways[firstOpenDoor]);
		}
		loadedSegments.Add(segment);
	}
	
	/// <summary>
	/// Subclasses call this when their initial spawning ends; DoContentLoad waits on the flag it
	/// sets.
	/// </summary>
	protected void OnAllInitialLevelSegmentsSpawned()
	{
		spawningInitialLevelSegmentsFinished = true;
	}
	
	/// <summary>
	/// The spawn point is the startPoint of the first segment marked isStartSegment. The player
	/// subscribes OnPlayerInitialized before its parameterless Init runs, and then the level
	/// callback fires with this level.
	/// </summary>
	protected void OnLevelInitialized()
	{
		UnityEngine.Transform spawnPoint = null;
		foreach(LevelSegment ls in loadedSegments)
		{
			if(ls.isStartSegment)
			{
				spawnPoint = ls.startPoint;
				break;
			}
		}
		Player.transform.position = spawnPoint.position;
		Player.transform.rotation = spawnPoint.rotation;
		Player.spawnLocation = spawnPoint;
		
		Player.OnPlayerInitialized += OnPlayerInitialized;
		Player.Init();
		
		if(onLevelInitializedCallback != null)
			onLevelInitializedCallback(this);
	}
	
	/// <summary>
	/// From here on, camera-volume changes drive segment loading and trimming through
	/// PlayerEnteredCameraVolume.
	/// </summary>
	private void OnPlayerInitialized(PlayerController player)
	{
		Player.CameraVolumeController.OnCameraVolumeChanged += PlayerEnteredCameraVolume;
	}
	
	/// <summary>
	/// Returns the index of the first loaded segment whose cameraVolumes contains the volume, or
	/// -1.
	/// </summary>
	private int GetPlayerSegmentIndexByCameraVolume(CameraVolume newCamVol)
	{
		for(int i = 0;i < loadedSegments.Count;i++)
		{
			if(loadedSegments[i].cameraVolumes.Contains(newCamVol))
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// The search starts at index 1, so the first segment and unknown segments return null.
	/// </summary>
	public LevelSegment GetLevelSegmentBefore(LevelSegment prevSegment)
	{
		for(int i = 1;i < loadedSegments.Count;i++)
		{
			if(loadedSegments[i] == prevSegment)
				return loadedSegments[i-1];
		}
		return null;
	}
	
	/// <summary>
	/// Returns null for the last segment or for a segment not in the list.
	/// </summary>
	public LevelSegment GetLevelSegmentAfter(LevelSegment prevSegment)
	{
		for(int i = 0;i < loadedSegments.Count;i++)
		{
			if(loadedSegments[i] == prevSegment)
			{
				if((i + 1) < loadedSegments.Count)
					return loadedSegments[i+1];
				break;
			}
		}
		return null;
	}
	
	public virtual string GetLevelSegmentOverride( LevelSegment segment )
	{
		return null;
	}
	
	/// <summary>
	/// Example: the player enters a volume in the segment at index 3. After the subclass hook,
	/// which may add segments, the index is found again and is still 3 if none were prepended.
	/// RemoveLeadingSegments(2) then drops one front segment, the player's segment moves to index
	/// 2, and the new front segment spawns blocking doorways toward the next one.
	/// </summary>
	public void PlayerEnteredCameraVolume(CameraVolume oldCamVol, CameraVolume newCamVol)
	{
		int segmentIndex = GetPlayerSegmentIndexByCameraVolume(newCamVol);
		
		// make sure we load the next segment before we auto remove
		if (segmentIndex >= 0)
		{
			PlayerEnteredCameraVolume(segmentIndex);
		}
		// Recomputed because the hook can insert segments at index 0 and shift every index.
		segmentIndex = GetPlayerSegmentIndexByCameraVolume(newCamVol);
		
		// An index of -1 or anything up to initialLevelSegmentCount leaves the list alone.
		if(segmentIndex > initialLevelSegmentCount)
		{
			int removedCount = RemoveLeadingSegments(segmentIndex - 1);
			segmentIndex = initialLevelSegmentCount;
			loadedSegments[0].SpawnDoorways(loadedSegments[1], true);
			Debug.Log("Adding blocking door. " + loadedSegments[0].gameObject.name);
		}
	}
	
	/// <summary>
	/// Subclass hook for the player entering the segment at index; it runs before any trimming.
	/// </summary>
	protected virtual void PlayerEnteredCameraVolume(int index)
	{
	}
	
	/// <summary>
	/// Index 0 prepends the segment, which then spawns doorways toward the old front; an empty list
	/// spawns none. Any other index moves the segment to the tail's first open doorway and appends
	/// it, and the old tail spawns doorways toward it. These calls pass false, unlike the true used
	/// after trimming.
	/// </summary>
	protected virtual void OnLevelSegmentSpawned(LevelSegment segment, int index)
	{
		LevelSegment prevSegment = null;
		LevelSegment nextSegment = null;
		if(index == 0)
		{
			if(loadedSegments.Count > 0)
			{
				prevSegment = segment;
				nextSegment = loadedSegments[0];
			}
			loadedSegments.Insert(0, segment);
		}
		else
		{
			prevSegment = loadedSegments[loadedSegments.Count-1];
			nextSegment = segment;
			int firstOpenDoor = GetFirstOpenDoor(prevSegment.doorways);
			PositionSegmentAfter(segment, ref prevSegment.doorways[firstOpenDoor]);
			loadedSegments.Add(segment);
		}
		
		if(prevSegment != null)
			prevSegment.SpawnDoorways(nextSegment, false);
	}
	
	/// <summary>
	/// The segment takes the doorway marker's world position and rotation. Its yaw, rounded to
	/// whole degrees and normalized by MathUtils, becomes the orientation of every non-cylinder
	/// camera volume, and every EntityController refreshes its facing.
	/// </summary>
	public void PositionSegmentAfter(LevelSegment segment, ref Doorway doorway)
	{
		segment.transform.position = doorway.locationMarker.position;
		segment.transform.rotation = doorway.locationMarker.rotation;
		
		int cameraDegrees = MathUtils.NormalizeRotation(Mathf.RoundToInt(segment.transform.rotation.eulerAngles.y));
		
		foreach(CameraVolume cameraVolume in segment.cameraVolumes)
		{
			if(cameraVolume.cameraConstraintType != CameraVolume.CameraConstraintType.Cylinder)
				cameraVolume.OrientationDegrees = cameraDegrees;
		}
		
		EntityController[] entityControllers = segment.GetComponentsInChildren<EntityController>();
		foreach(EntityController eCtrl in entityControllers)
		{
			eCtrl.UpdateFacingDirection(null);
		}
	}
	
	/// <summary>
	/// Returns the lowest index whose type is not CLOSED, or -1 when the array is empty or every
	/// doorway is closed.
	/// </summary>
	public static int GetFirstOpenDoor(Doorway[] doorways)
	{
		for(int i = 0;i < doorways.Length;i++)
		{
			if(doorways[i].type != DoorType.CLOSED)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Same search from the end: the highest non-closed index, or -1.
	/// </summary>
	public static int GetLastOpenDoor(Doorway[] doorways)
	{
		for(int i = doorways.Length - 1;i >= 0;i--)
		{
			if(doorways[i].type != DoorType.CLOSED)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Reference search that returns -1 for segments no longer loaded.
	/// </summary>
	public int FindLevelSegmentIndex(LevelSegment segment)
	{
		for(int i = 0;i < loadedSegments.Count;i++)
		{
			if(loadedSegments[i] == segment)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// When the checkpoint lies in a checkpoint segment, the segments before it are trimmed so it
	/// lands at index 1; otherwise the following segment is checked the same way. A checkpoint
	/// outside any LevelSegment is ignored.
	/// </summary>
	private void OnCheckpointEnterHandler(GameObject gameObj, float timeGain)
	{
		LevelSegment segment = gameObj.GetComponentInParent<LevelSegment>();
		if(segment != null)
		{
			int segmentIndex = FindLevelSegmentIndex(segment);
			if(segment.isCheckpointSegment)
			{
				RemoveLeadingSegments(segmentIndex);
			}
			else if( (segmentIndex + 1) < loadedSegments.Count )
			{
				// Also check the next segment, sometimes the checkpoints are just before the next segment
				segment = loadedSegments[segmentIndex + 1];
				if(segment.isCheckpointSegment)
				{
					RemoveLeadingSegments(segmentIndex + 1);
				}
			}
		}
	}
	
	/// <summary>
	/// Removes index - 1 segments from the front when index is above 1, leaving the segment that
	/// was at index at position 1 with one predecessor kept. Example: index 4 despawns three
	/// segments. An index of 1, 0 or -1 removes nothing. Returns the number removed.
	/// </summary>
	protected virtual int RemoveLeadingSegments(int index)
	{
		int numRemoved = 0;
		// This stops the first few segments from despawning so they won't double despawn.
		while(index > 1)
		{
			// Go down to 1 not 0 since we want to keep the previous segment despawn in case the player turns froward
			// after crossing a checkpoint without going further forward.
			
			Debug.Log("Removing Room: " + loadedSegments[0].gameObject.name);
			levelSegmentFactory.DespawnLevelSegment(loadedSegments[0]);
			loadedSegments.RemoveAt(0);
			index--;
			numRemoved++;
		}
		return numRemoved;
	}
	
	/// <summary>
	/// Calls Unity's Resources.UnloadUnusedAssets; the async operation it returns is not waited on
	/// here.
	/// </summary>
	protected void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Multiplies the abstract level score by the design constant, default 1.25, rounding up: a
	/// score of 1001 gives 1252, so CalculateNoDamageBonusPointsValue returns 251.
	/// </summary>
	public virtual int CalculateLevelScoreWithNoDamageBonus()
	{
		float bonusMultiplier = AccountManager.GetDesignConstantFloat("NoDamageBonusMultiplier", 1.25f);
		
		return Mathf.CeilToInt(CalculateLevelScore() * bonusMultiplier);
	}

	public virtual int CalculateNoDamageBonusPointsValue()
	{
		return (CalculateLevelScoreWithNoDamageBonus() - CalculateLevelScore());
	}
	
	public abstract void GetLevelScoreTimeMetrics(out float timeValue, out float maxTimeValue, out float starRequirement);
	public abstract int CalculateLevelScore();
	
	/// <summary>
	/// Percent of the level's bot count killed, rounded up: 3 of 4 gives 75, 1 of 3 gives 34. A bot
	/// count of 0 is clamped to 1, so the division never uses zero.
	/// </summary>
	public virtual int CalculateBotKillPercent()
	{
		return Mathf.CeilToInt((float)GameManager.Instance.BotsKilled / (float)Mathf.Max(LevelDetails.botCount,1) * 100f);
	}
	/// <summary>
	/// Time left under the star requirement, never negative: a requirement of 30 and a timer of
	/// 22.5 give 7.5.
	/// </summary>
	public virtual float CalculateTimeBelowPar()
	{
		return Mathf.Max(0f, StarTimeRequirement - GameManager.Instance.MissionTimer);
	}
	/// <summary>
	/// Bot score times its multiplier, times the 100-percent multiplier only when every bot was
	/// killed, truncated toward zero by the int cast.
	/// </summary>
	public virtual int CalculateBotScoreValue()
	{
		float botScoreMultiplier = AccountManager.GetDesignConstantFloat("ScoreBotScoreMultiplier", 1f);
		float botScore100PercentMultiplier = AccountManager.GetDesignConstantFloat("ScoreBotScore100PercentMultiplier", 1f);
		
		int botScore = (int)((GameManager.Instance.BotScore *
			botScoreMultiplier) *
			(CalculateBotKillPercent() < 100 ? 1f : botScore100PercentMultiplier));
		
		return botScore;
	}
	/// <summary>
	/// Rounded up: 7.5 below par with the default multiplier of 100 gives 750.
	/// </summary>
	public virtual int CalculateTimeScoreValue()
	{
		int timeScoreMultiplier = AccountManager.GetDesignConstantInt("ScoreTimeMultiplier", 100);
		
		int timeScore = Mathf.CeilToInt(CalculateTimeBelowPar() * timeScoreMultiplier);
		
		return timeScore;
	}
	/// <summary>
	/// A flat design constant, 2000 by default, that does not depend on the run.
	/// </summary>
	public virtual int CalculateCompletionScoreValue()
	{
		int completionScore = AccountManager.GetDesignConstantInt("ScoreCompletionValue",2000);
		
		return completionScore;
	}
	
	public abstract bool GotTimeStar();
	
	/// <summary>
	/// True only when GameManager reports no damage for this run.
	/// </summary>
	public virtual bool GotNoDamageBonus()
	{
		bool goodValue = true;
		return (GameManager.Instance.NoDamageThisRun == goodValue);
	}
	public virtual bool GotBotKillStar()
	{
		return CalculateBotKillPercent() >= StarBotKillPercent;
	}
	public virtual bool GotLevelCompletionStar()
	{
		return true;
	}
	/// <summary>
	/// Adds the star bonus once per earned star, so the default range is 0 to 6000; the completion
	/// star always counts here unless a subclass overrides it.
	/// </summary>
	public virtual int GetLevelStarBonusValue()
	{
		int starBonusValue = AccountManager.GetDesignConstantInt("ScoreStarBonus", 2000);
		
		int currentStarBonusValue = 0;
		if(GotLevelCompletionStar())
			currentStarBonusValue += starBonusValue;
		if(GotBotKillStar())
			currentStarBonusValue += starBonusValue;
		if(GotTimeStar())
			currentStarBonusValue += starBonusValue;
		
		return currentStarBonusValue;
	}
	public abstract int GetLevelSeed();
	public abstract string GetLevelSegmentStringForHash();
	
	/// <summary>
	/// Concatenates each bot stat key with its value in enumeration order; the result is empty when
	/// no details exist.
	/// </summary>
	public virtual string GetBotLevelStringForHash()
	{
		string retValue = string.Empty;
		if(LevelDetails != null)
		{
			foreach(KeyValuePair<string,int> kvp in LevelDetails.botStats)
			{
				retValue += kvp.Key + kvp.Value.ToString();
			}
		}
		
		return retValue;
	}
	
	/// <summary>
	/// Per-level progress record read from and written to JSON; a time equal to DateTime.MinValue
	/// means the event never happened.
	/// </summary>
	public class LevelStatus
	{
		public string levelKey;
		public DateTime lastPlayedTime = DateTime.MinValue;
		public int inStockCount = 1;
		public int restockBuyCount = 0;
		public DateTime lastRestockTime = DateTime.MinValue;
		public DateTime lastCompletedTime = DateTime.MinValue;
		/// <summary>
		/// Score -1 means no completion; 0 or more earns the completion star in the base
		/// GotLevelCompletionStar.
		/// </summary>
		public int score = -1;
		public int dailyCount = 0;
		public int arduousness = -1;
		
		/// <summary>
		/// A null argument keeps every field default.
		/// </summary>
		public LevelStatus(JSONObject json = null)
		{
			FromJson(json);
		}
		
		/// <summary>
		/// Writes only the groups whose time is set: play and restock fields after any play,
		/// completion fields after any completion. Score and level key are left to subclasses.
		/// </summary>
		public virtual JSONObject ToJson()
		{
			JSONObject retValue = new JSONObject(JSONObject.Type.OBJECT);
			if( lastPlayedTime != DateTime.MinValue )
			{
				retValue.AddField("LastPlayedTime",lastPlayedTime.ToString());
				retValue.AddField("InStockCount",inStockCount);
				
				retValue.AddField("RestockBuyCount",restockBuyCount);
				retValue.AddField("LastRestockTime",lastRestockTime.ToString());
			}
			if( lastCompletedTime != DateTime.MinValue )
			{
				retValue.AddField("LastCompleted",lastCompletedTime.ToString());
				retValue.AddField("DailyCount",dailyCount);
			}
			return retValue;
		}
		
		/// <summary>
		/// Keys compare case-insensitively and unknown keys are ignored; restock and completion
		/// times are read only from string values, and counts pass their current value as the
		/// conversion default.
		/// </summary>
		public virtual void FromJson(JSONObject json)
		{
			if(json != null && json.type == JSONObject.Type.OBJECT)
			{
				for(int i = 0;i < json.list.Count;i++)
				{
					string key = json.keys[i].ToLower();
					JSONObject val = json.list[i];
					if(key == "levelkey")
					{
						levelKey = JsonUtils.ConvertToString(val,null);
					}
					else if(key == "lastplayedtime")
					{
						lastPlayedTime = JsonUtils.ConvertBulkToDate(val);
					}
					else if(key == "instockcount")
					{
						inStockCount = JsonUtils.ConvertToInteger(val,inStockCount);
					}
					else if(key == "restockbuycount")
					{
						restockBuyCount = JsonUtils.ConvertToInteger(val,restockBuyCount);
					}
					else if(key == "lastrestocktime" && val.type == JSONObject.Type.STRING)
					{
						lastRestockTime = JsonUtils.ConvertBulkToDate(val);
					}
					else if(key == "lastcompleted" && val.type == JSONObject.Type.STRING)
					{
						lastCompletedTime = JsonUtils.ConvertBulkToDate(val);
					}
					else if(key == "dailycount")
					{
						dailyCount = JsonUtils.ConvertToInteger(val,dailyCount);
					}
				}
				
				// A loaded completion time therefore also earns the completion star in the base
				// class.
				if( lastCompletedTime != DateTime.MinValue )
				{
					score = 0; // Flag entry as obsolete
				}
			}
		}
		
		/// <summary>
		/// Returns whether the level can be played now and sets nextPlayTime. A non-replayable
		/// level with no stock is refused at once, and a level with neither a play delay nor a
		/// restock delay is always playable. Otherwise stock is refilled to restockCount when a new
		/// restock interval has begun since lastRestockTime; this changes inStockCount but not
		/// lastRestockTime.
		/// </summary>
		public bool GetLevelStatusInfo(LevelDetails level, out System.DateTime nextPlayTime)
		{
			System.DateTime currentTime = AccountManager.Instance.UTCNowWithOffset();
			if(!level.replayable && inStockCount == 0)
			{
				nextPlayTime = currentTime;
				return false;
			}
			if(level.playDelay.TotalSeconds <= 0.0 && level.restockDelay.TotalSeconds <= 0.0)
			{
				nextPlayTime = currentTime;
				return true;
			}
			
			if( AccountManager.TimeStampIsInNewInterval( currentTime , lastRestockTime , (float)level.restockDelay.TotalSeconds) )
			{
				inStockCount = level.restockCount;
			}
			
			// Out of stock: wait for the later of the next restock interval start and the play
			// delay after the last play. Example: with stock left, a one-hour play delay and a
			// last play thirty minutes ago, nextPlayTime is thirty minutes ahead and the result is
			// false.
			if(inStockCount <= 0)
			{
				nextPlayTime = AccountManager.GetNextIntervalStartTime( AccountManager.Instance.UTCNowWithOffset() , level.restockDelay );
				DateTime playDelayTime = lastPlayedTime.Add(level.playDelay);
				if(playDelayTime > nextPlayTime)
				{
					nextPlayTime = playDelayTime;
				}
			}
			else
			{
				if(level.playDelay.TotalSeconds > 0.0)
				{
					nextPlayTime = lastPlayedTime.Add(level.playDelay);
				}
				else
				{
					nextPlayTime = currentTime;
					return true;
				}
			}
			
			return nextPlayTime <= currentTime && inStockCount > 0;
		}
		
		/// <summary>
		/// Looks the key up at MAX_DIFF; an unknown key yields 0 stars.
		/// </summary>
		public int GetStarCount()
		{
			LevelDetails level = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
			if(level == null)
				return 0;
			return GetStarCount(level);
		}
		
		public virtual bool GotLevelCompletionStar(LevelDetails level)
		{
			return score >= 0;
		}
		public virtual bool GotBotKillStar(LevelDetails level)
		{
			return false;
		}
		/// <summary>
		/// Counts the completion, bot-kill and time stars, giving 0 to 3; the base class grants
		/// only the completion star.
		/// </summary>
		public int GetStarCount(LevelDetails level)
		{
			int retValue = 0;
			if(GotLevelCompletionStar(level))
				retValue++;
			if(GotBotKillStar(level))
				retValue++;
			if(GotTimeStar(level))
				retValue++;
			return retValue;
		}
		
		public virtual bool GotTimeStar(LevelDetails level)
		{
			return false;
		}
	}
	
	/// <summary>
	/// Adds run statistics to the status and routes star checks to LevelEndless or LevelCampaign by
	/// the level's isEndless flag.
	/// </summary>
	public class ScoredLevelStatus : LevelStatus
	{
		public int botsKilled = 0;
		public int botSpawnCount = 1;
		public int botScore = 0;
		public int maxComboCount = 0;
		public float timeRemainingOrElapsed = 0f;
		public int checkpointCount = 0;
		public bool noDamageBonus = false;
		
		public int reviveCount = 0;
		
		/// <summary>
		/// The base constructor calls the virtual FromJson, which runs this override; C# runs this
		/// class's field initializers before the base constructor, so the defaults do not overwrite
		/// parsed values.
		/// </summary>
		public ScoredLevelStatus(JSONObject json) : base(json){}
		
		public override string ToString()
		{
			return base.ToString() +
				"{levelKey:" + levelKey +
				", score:" + score.ToString() +
				", botsKilled:" + botsKilled.ToString() +
				", botSpawnCount:" + botSpawnCount.ToString() +
				", botScore:" + botScore.ToString() +
				", maxComboCount:" + maxComboCount.ToString() +
				", timeRemainingOrElapsed:" + timeRemainingOrElapsed.ToString() +
				", lastPlayedTime:" + lastPlayedTime.ToString() +
				", inStockCount:" + inStockCount.ToString() +
				", lastRestockTime:" + lastRestockTime.ToString() +
				", lastCompletedTime:" + lastCompletedTime.ToString() +
				", dailyCount:" + dailyCount.ToString() +
				", checkpointCount:" + checkpointCount.ToString() +
				", noDamageBonus:" + noDamageBonus.ToString() +
				", reviveCount:" + reviveCount.ToString() + "}";
		}
		
		/// <summary>
		/// Extends the base object with the key, score and run stats; the time field is written
		/// under "TimeRemaining", the key FromJson reads back.
		/// </summary>
		public override JSONObject ToJson()
		{
			JSONObject retValue = base.ToJson();
			retValue.AddField("LevelKey",levelKey);
			retValue.AddField("Score",score);
			retValue.AddField("BotsKilled",botsKilled);
			retValue.AddField("BotSpawnCount",botSpawnCount);
			retValue.AddField("BotScore",botScore);
			retValue.AddField("MaxComboCount",maxComboCount);
			retValue.AddField("TimeRemaining",timeRemainingOrElapsed);
			retValue.AddField("CheckpointCount",checkpointCount);
			retValue.AddField("NoDamageBonus",noDamageBonus);
			retValue.AddField("ReviveCount",reviveCount);
			return retValue;
		}
		
		/// <summary>
		/// Base parsing runs first, so a score key here overrides the 0 set by a completion time. A
		/// JSON value that is not an object, such as a bare number, is read entirely as the score,
		/// defaulting to -1.
		/// </summary>
		public override void FromJson(JSONObject json)
		{
			base.FromJson(json);
			
			if(json != null)
			{
				if(json.type == JSONObject.Type.OBJECT)
				{
					for(int i = 0;i < json.list.Count;i++)
					{
						string key = json.keys[i].ToLower();
						JSONObject val = json.list[i];
						if(key == "score")
						{
							score = JsonUtils.ConvertToInteger(val,-1);
						}
						else if(key == "botskilled")
						{
							botsKilled = JsonUtils.ConvertToInteger(val,0);
						}
						else if(key == "botspawncount")
						{
							botSpawnCount = JsonUtils.ConvertToInteger(val,0);
						}
						else if(key == "maxcombocount")
						{
							maxComboCount = JsonUtils.ConvertToInteger(val,0);
						}
						else if(key == "botscore")
						{
							botScore = JsonUtils.ConvertToInteger(val,0);
						}
						else if(key == "timeremaining")
						{
							timeRemainingOrElapsed = JsonUtils.ConvertToFloat(val,0f);
						}
						else if(key == "checkpointcount")
						{
							checkpointCount = JsonUtils.ConvertToInteger(val,checkpointCount);
						}
						else if(key == "nodamagebonus")
						{
							noDamageBonus = JsonUtils.ConvertToBool(val,noDamageBonus);
						}
						else if(key == "revivecount")
						{
							reviveCount = JsonUtils.ConvertToInteger(val,reviveCount);
						}
					}
					
				}
				else
				{
					score = JsonUtils.ConvertToInteger(json,-1);
				}
			}
		}
		
		/// <summary>
		/// Same rounding as Level.CalculateBotKillPercent but from saved counts: 5 of 6 gives 84.
		/// </summary>
		public int CalculateBotKillPercentage()
		{
			return Mathf.CeilToInt((float)botsKilled / (float)Mathf.Max(botSpawnCount,1) * 100f);
		}
		
		public override bool GotLevelCompletionStar(LevelDetails level)
		{
			if(level.isEndless)
			{
				return LevelEndless.GotLevelCompletionStar( level, this );
			}
			else
			{
				return LevelCampaign.GotLevelCompletionStar( level, this );
			}
		}
		
		public override bool GotBotKillStar(LevelDetails level)
		{
			if(level.isEndless)
			{
				return LevelEndless.GotBotKillStar( level, this );
			}
			else
			{
				return LevelCampaign.GotBotKillStar( level, this );
			}
		}
		
		public override bool GotTimeStar(LevelDetails level)
		{
			if(level.isEndless)
			{
				return LevelEndless.GotTimeStar( level, this );
			}
			else
			{
				return LevelCampaign.GotTimeStar( level, this );
			}
		}
	}
	
	/// <summary>
	/// Never returns null: without a key or a stored status it returns a fresh default LevelStatus
	/// that this method does not store.
	/// </summary>
	public virtual LevelStatus GetLevelStatus()
	{
		string levelKey = GetLevelKey();
		LevelStatus retValue = null;
		if(levelKey != null)
		{
			retValue = AccountManager.Instance.GetLevelStatusForLevel(levelKey);
			if(retValue != null)
				return retValue;
		}
		
		return new LevelStatus();
	}
	
	public JSONObject GetLevelStatusJson()
	{
		return GetLevelStatus().ToJson();
	}
	
	public string GetLevelKey()
	{
		return LevelDetails == null ? null : LevelDetails.key;
	}
	
	/// <summary>
	/// Despawns every loaded segment through the factory and empties the list.
	/// </summary>
	public virtual void Cleanup()
	{
		foreach(LevelSegment segment in loadedSegments)
		{
			levelSegmentFactory.DespawnLevelSegment(segment);
		}
		loadedSegments.Clear();
	}
	
	/// <summary>
	/// Removing first keeps each callback subscribed at most once.
	/// </summary>
	public void AddLevelInitializedCallback( OnLevelInitialized callback )
	{
		onLevelInitializedCallback -= callback; //remove duplicates
		onLevelInitializedCallback += callback;
	}
	public void RemoveLevelInitializedCallback( OnLevelInitialized callback )
	{
		onLevelInitializedCallback -= callback;
	}
	
	/// <summary>
	/// Hashes the subclass's segment string with string.GetHashCode; the extended version appends
	/// the bot stats string before hashing.
	/// </summary>
	public virtual int GetLevelHash()
	{
		string hashString = GetLevelSegmentStringForHash();
		return hashString.GetHashCode();
	}
	
	public virtual int GetLevelExtendedHash()
	{
		string hashString = GetLevelSegmentStringForHash();
		hashString += GetBotLevelStringForHash();
		return hashString.GetHashCode();
	}
}
