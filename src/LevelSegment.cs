using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A room of a level. Its doorways are the exits the next segment is placed at; its camera
/// volumes and factories are found among its children and told they belong to it. Init sets up
/// its activatables and event monitors and activates its factories; CleanUp takes the factories'
/// objects back; ResetRuntime puts the room back to its starting state (a revive runs CleanUp,
/// ResetRuntime and Init(true) on the furthest room). The player entering and leaving it is
/// followed through GameManager's segment events, which turn its bots' AI on and off.
/// </summary>
public class LevelSegment : MonoBehaviour
{
	public Doorway[] doorways = new Doorway[0];
	public bool isStartSegment = false;
	/// <summary>
	/// Where the player is placed when the level starts in this segment.
	/// </summary>
	public Transform startPoint;
	public bool isCheckpointSegment = false;
	/// <summary>
	/// The endless level puts a checkpoint after segments weighing weightBetweenCheckpoints.
	/// </summary>
	public int weight = 1;
	/// <summary>
	/// Endless mode: the segment after this one is taken from these groups, and the one before it
	/// must come from levelSegmentBeforeGroups. 0 means any.
	/// </summary>
	public LevelSegmentGroups levelSegmentAfterGroups = 0;
	public LevelSegmentGroups levelSegmentBeforeGroups = 0;

	public List<CameraVolume> cameraVolumes = new List<CameraVolume>();

	protected List<GameObjectFactory> factories = new List<GameObjectFactory>();
	protected List<Transform> spawnedDoors = new List<Transform>();
	protected bool listeningToGameManager = false;

	/// <summary>
	/// True while the player is inside this segment.
	/// </summary>
	public bool PlayerIsInSegment { get; protected set; }

	/// <summary>
	/// True once the player has entered this segment since its last ResetRuntime.
	/// </summary>
	public bool PlayerHasEntered { get; protected set; }

	public string RoomName
	{
		get { return SceneUtils.RemoveInstanceArtifactsFromName(name); }
	}

	protected virtual void Awake()
	{
		// Gathered before anything is spawned into the segment, so only the room's own volumes and
		// factories are taken.
		foreach (CameraVolume cameraVolume in GetComponentsInChildren<CameraVolume>(true))
		{
			if (!cameraVolumes.Contains(cameraVolume))
			{
				cameraVolumes.Add(cameraVolume);
			}
		}
		foreach (CameraVolume cameraVolume in cameraVolumes)
		{
			if (cameraVolume != null)
			{
				cameraVolume.owningLevelSegment = this;
			}
		}
		factories.AddRange(GetComponentsInChildren<GameObjectFactory>(true));
		foreach (GameObjectFactory factory in factories)
		{
			factory.owningLevelSegment = this;
		}
	}

	public virtual void Init(bool onRevive)
	{
		if (!listeningToGameManager && GameManager.Instance != null)
		{
			GameManager.Instance.onPlayerEnteredLevelSegment += OnPlayerEnteredLevelSegment;
			GameManager.Instance.onPlayerExitedLevelSegment += OnPlayerExitedLevelSegment;
			listeningToGameManager = true;
		}

		foreach (Activatable activatable in GetComponentsInChildren<Activatable>(true))
		{
			activatable.Init();
		}
		foreach (EventMonitor monitor in GetComponentsInChildren<EventMonitor>(true))
		{
			monitor.Init();
		}
		foreach (GameObjectFactory factory in factories)
		{
			if (factory != null)
			{
				factory.Activate();
			}
		}
		// Bots spawned while the player is already here (a revive) get their AI at once.
		if (PlayerIsInSegment)
		{
			EnableBotAI(true);
		}
	}

	public virtual void ResetRuntime()
	{
		foreach (Activatable activatable in GetComponentsInChildren<Activatable>(true))
		{
			activatable.ResetRuntime();
		}
		foreach (EventMonitor monitor in GetComponentsInChildren<EventMonitor>(true))
		{
			monitor.ResetRuntime();
		}
		foreach (Checkpoint checkpoint in GetComponentsInChildren<Checkpoint>(true))
		{
			checkpoint.ResetRuntime();
		}
		foreach (CameraVolume cameraVolume in cameraVolumes)
		{
			if (cameraVolume != null)
			{
				cameraVolume.ResetRuntime();
			}
		}
		PlayerHasEntered = false;
	}

	/// <summary>
	/// Takes back everything the segment's factories spawned.
	/// </summary>
	public void CleanUp()
	{
		foreach (GameObjectFactory factory in factories)
		{
			if (factory != null)
			{
				factory.CleanUp();
			}
		}
	}

	/// <summary>
	/// Puts door pieces from the level's door set at the doorways, replacing the ones put there
	/// before. The first open doorway leads to nextSegment and gets a door of its own type, or a
	/// closed one when blocking; every other doorway is closed.
	/// </summary>
	public void SpawnDoorways(LevelSegment nextSegment, bool blocking)
	{
		foreach (Transform door in spawnedDoors)
		{
			if (door != null)
			{
				Destroy(door.gameObject);
			}
		}
		spawnedDoors.Clear();

		DoorSet doorSet = Level.Instance != null ? Level.Instance.LevelDoorSet : null;
		if (doorSet == null)
		{
			return;
		}

		int connectingDoor = nextSegment != null ? Level.GetFirstOpenDoor(doorways) : -1;
		for (int i = 0; i < doorways.Length; i++)
		{
			Doorway doorway = doorways[i];
			if (doorway == null || doorway.locationMarker == null)
			{
				continue;
			}
			DoorType type = (i == connectingDoor && !blocking) ? doorway.type : DoorType.CLOSED;
			Transform[] doorPrefabs = doorSet.GetDoorArray(type, doorway.doorDirection);
			if (doorPrefabs == null || doorPrefabs.Length == 0)
			{
				continue;
			}
			Transform doorPrefab = doorPrefabs[Random.Range(0, doorPrefabs.Length)];
			if (doorPrefab == null)
			{
				continue;
			}
			Transform door = Instantiate(doorPrefab, doorway.locationMarker.position, doorway.locationMarker.rotation) as Transform;
			door.SetParent(transform, true);
			spawnedDoors.Add(door);
		}
	}

	public void OpenDoors()
	{
		foreach (Door door in GetComponentsInChildren<Door>())
		{
			if (door.currentState == Door.DoorState.Closed)
			{
				door.Activate();
			}
		}
	}

	public void CloseDoors()
	{
		foreach (Door door in GetComponentsInChildren<Door>())
		{
			if (door.currentState == Door.DoorState.Opened)
			{
				door.Activate();
			}
		}
	}

	/// <summary>
	/// The segment's first checkpoint, or null.
	/// </summary>
	public Checkpoint GetCheckpoint()
	{
		Checkpoint[] checkpoints = GetComponentsInChildren<Checkpoint>(true);
		return checkpoints.Length > 0 ? checkpoints[0] : null;
	}

	protected void OnPlayerEnteredLevelSegment(LevelSegment segment)
	{
		if (segment == this)
		{
			PlayerIsInSegment = true;
			PlayerHasEntered = true;
			EnableBotAI(true);
		}
	}

	protected void OnPlayerExitedLevelSegment(LevelSegment segment)
	{
		if (segment == this)
		{
			PlayerIsInSegment = false;
			EnableBotAI(false);
		}
	}

	// The segment's bots think only while the player is in it.
	protected void EnableBotAI(bool enable)
	{
		foreach (GameObjectFactory factory in factories)
		{
			BotFactory botFactory = factory as BotFactory;
			if (botFactory != null)
			{
				botFactory.EnableAI(enable);
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (listeningToGameManager && GameManager.Instance != null)
		{
			GameManager.Instance.onPlayerEnteredLevelSegment -= OnPlayerEnteredLevelSegment;
			GameManager.Instance.onPlayerExitedLevelSegment -= OnPlayerExitedLevelSegment;
		}
	}
}
