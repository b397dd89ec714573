using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
	// The level assets a build holds: a level prefab for each prefab name of the level db, listed in
	// Resources/Levels/LevelsList, and the zone bundle its segments come from (StreamingAssets). The
	// segments, door set and player are blank but for the parts the level code reads: two rooms, the
	// first with the start point and a door to the second, the second ending in a checkpoint. An
	// endless level picks its segments from name lists: a start room, runs to the right (three, as
	// it keeps the last two picked from coming again) and a checkpoint room. Each room has a floor;
	// the start room a loot tube; the campaign rooms and the endless runs share out the level's bots
	// (botStats), a bot factory for each kind, the later rooms getting the odd ones. The player
	// records its movement for the level's ghost, which plays a recorded run back.
	public static class Levels
	{
		public const string Bundle = "Rooms";
		public static readonly string[] SegmentNames = { "Room1", "Room2" };
		public const string EndlessStart = "EndlessStart";
		public static readonly string[] EndlessRuns = { "EndlessRun1", "EndlessRun2", "EndlessRun3" };
		public const string EndlessCheckpoint = "EndlessCheckpoint";

		// Room size along x; the next room is placed at the first room's doorway.
		const float RoomLength = 20f;

		// Where a room's bots stand: out of sight (NPCController.visionRange) of its start point, in
		// a row that ends before the checkpoint (its trigger, and the player's half-width).
		const float FirstBotX = 12.5f;
		const float LastBotX = RoomLength - 3.5f;
		const float BotSpacing = 1.2f;

		public static void Provide()
		{
			LevelLoader.LoadLevelDb();
			LevelsList list = Resources.Load<LevelsList>(LevelLoader.levelsListPrefabPath);
			foreach (LevelLoader.ZoneDetails zone in LevelLoader.Zones) {
				WriteBundle(zone.name);
				foreach (LevelDetails details in zone.levels) {
					bool endless = details.levelType == AccountManager.LevelType.ENDLESS;
					Level level = endless ? Resources.Load<LevelEndless>("Levels/" + details.prefabName) : Resources.Load<LevelCampaign>("Levels/" + details.prefabName);
					if (list.levelsList.Contains(level)) {
						continue;
					}
					level.zoneName = zone.name;
					if (endless) {
						Endless((LevelEndless)level);
					} else {
						((LevelCampaign)level).levelSegmentNames = SegmentNames;
					}
					level.requiredAssetBundles = new List<string> { BundleLoader.masterBundleFileName, Bundle };
					level.playerPrefab = PlayerPrefab();
					level.ghostPrefab = GhostPrefab();
					list.levelsList.Add(level);
				}
			}
			// A loaded bundle's assets are blank: the rooms are put together when they are made.
			EngineHost.BundleAssetDresser -= DressRoom;
			EngineHost.BundleAssetDresser += DressRoom;
		}

		// The bundle file lists the names of the assets it holds.
		static void WriteBundle(string zoneName)
		{
			string folder = Path.Combine(EngineHost.StreamingAssetsPath, "Android", zoneName);
			Directory.CreateDirectory(folder);
			List<string> names = new List<string> { zoneName + "DoorSet_Merged.prefab" };
			foreach (string segment in SegmentNames.Concat(EndlessRuns).Append(EndlessStart).Append(EndlessCheckpoint)) {
				names.Add(Level.GetMergedLevelSegmentName(segment) + ".prefab");
			}
			File.WriteAllLines(Path.Combine(folder, Bundle + ".unity3d"), names);
		}

		// The endless level's name lists, in the merged form the level keeps its recent picks in;
		// those it has none for are empty, as the inspector leaves them.
		static void Endless(LevelEndless level)
		{
			foreach (FieldInfo f in typeof(LevelEndless).GetFields()) {
				if (f.FieldType == typeof(string[])) {
					f.SetValue(level, new string[0]);
				}
			}
			level.startSegmentNames = new[] { Level.GetMergedLevelSegmentName(EndlessStart) };
			level.rightLevelSegmentNames = EndlessRuns.Select(Level.GetMergedLevelSegmentName).ToArray();
			level.rightCheckpointSegmentNames = new[] { Level.GetMergedLevelSegmentName(EndlessCheckpoint) };
		}

		static void DressRoom(string assetName, GameObject asset)
		{
			string name = Path.GetFileNameWithoutExtension(assetName).Replace("_Merged", "");
			int i = System.Array.IndexOf(SegmentNames, name);
			if (i >= 0) {
				Room(asset, i == 0, i == SegmentNames.Length - 1);
				RoomBots(asset, i, SegmentNames.Length);
			} else if (name == EndlessStart || name == EndlessCheckpoint || EndlessRuns.Contains(name)) {
				Room(asset, name == EndlessStart, name == EndlessCheckpoint).isCheckpointSegment = name == EndlessCheckpoint;
				RoomBots(asset, System.Array.IndexOf(EndlessRuns, name), EndlessRuns.Length);
			}
		}

		// The room's share of each kind of the level's bots, standing in a row.
		static void RoomBots(GameObject room, int index, int rooms)
		{
			LevelDetails details = Level.Instance != null ? Level.Instance.LevelDetails : null;
			if (index < 0 || details == null || details.botStats == null) {
				return;
			}
			int placed = 0;
			int total = details.botStats.Sum(bots => Share(bots.Value, index, rooms));
			float spacing = total > 1 ? Mathf.Min(BotSpacing, (LastBotX - FirstBotX) / (total - 1)) : BotSpacing;
			foreach (KeyValuePair<string, int> bots in details.botStats) {
				int count = Share(bots.Value, index, rooms);
				Transform prefab = Bots.Prefab(bots.Key);
				if (count == 0 || prefab == null) {
					continue;
				}
				BotFactory factory = Part(room, bots.Key + "Factory", Vector3.zero).AddComponent<BotFactory>();
				factory.prefab = prefab;
				factory.patrolLocations = new NavPoint[0];
				factory.spawnLocations = new NavPoint[count];
				for (int b = 0; b < count; b++) {
					factory.spawnLocations[b] = Part(room, bots.Key + b, new Vector3(FirstBotX + spacing * placed++, 1f, 0f)).AddComponent<NavPoint>();
				}
			}
		}

		// A room's share of a kind's bots: the later rooms get the odd ones.
		static int Share(int bots, int index, int rooms)
		{
			return bots / rooms + (index >= rooms - bots % rooms ? 1 : 0);
		}

		static LevelSegment Room(GameObject room, bool first, bool last)
		{
			LevelSegment segment = room.AddComponent<LevelSegment>();
			segment.isStartSegment = first;
			segment.startPoint = Part(room, "StartPoint", new Vector3(2f, 1f, 0f)).transform;
			Doorway door = new Doorway();
			door.locationMarker = Part(room, "Exit", new Vector3(RoomLength, 0f, 0f)).transform;
			door.type = DoorType.OPEN;
			segment.doorways = new Doorway[] { door };

			GameObject volume = Part(room, "CameraVolume", new Vector3(RoomLength / 2f, 0f, 0f));
			BoxCollider volumeBox = volume.AddComponent<BoxCollider>();
			volumeBox.size = new Vector3(RoomLength, RoomLength, RoomLength);
			volumeBox.isTrigger = true;
			// play runs along the rooms' x axis: screen right is world +x
			CameraVolume camera = volume.AddComponent<CameraVolume>();
			camera.cameraConstraintType = CameraVolume.CameraConstraintType.Z_Plane;
			camera.cameraConstraintInverted = true;
			Part(room, "Floor", new Vector3(RoomLength / 2f, -0.5f, 0f)).AddComponent<BoxCollider>().size = new Vector3(RoomLength, 1f, RoomLength);

			if (first) {
				// the level's loot tube, a pickup the player (or a pet) collects
				LootTableController tube = Part(room, "LootTube", new Vector3(8f, 1f, 0f)).AddComponent<LootTableController>();
				tube.lootTable = Level.Instance != null ? Level.Instance.LootTubeLootTable : string.Empty;
				tube.accel = 20f;
			}

			if (last) {
				GameObject end = Part(room, "Checkpoint", new Vector3(RoomLength - 2f, 1f, 0f));
				end.AddComponent<BoxCollider>().isTrigger = true;
				Checkpoint checkpoint = end.AddComponent<Checkpoint>();
				checkpoint.activateList = new Activatable[0];
				checkpoint.colliderList = new Collider[0];
				checkpoint.soundEffects = new AudioClip[0];
			}
			return segment;
		}

		static GameObject Part(GameObject parent, string name, Vector3 position)
		{
			GameObject part = EngineHost.CreateAsset(name);
			part.transform.SetParent(parent.transform, false);
			part.transform.localPosition = position;
			return part;
		}

		// The mission's player: the parts of the menu's player, tagged as the player and on its
		// layer, with the jetpack volume its dashes hit with and the recorder of its run.
		static PlayerController PlayerPrefab()
		{
			GameObject player = EngineHost.CreateAsset("Player");
			player.tag = "Player";
			player.layer = Bots.PlayerLayer;
			PlayerController controller = Scenes.PlayerParts(player);
			SweptSphereForWeapon volume = Part(player, "JetpackVolume", Vector3.zero).AddComponent<SweptSphereForWeapon>();
			volume.radius = 1f;
			controller.jetpackVolume = volume;
			player.AddComponent<NetMovement>();
			return controller;
		}

		// The ghost a level plays a recorded run back with, moved by its character controller.
		static NetMovement GhostPrefab()
		{
			GameObject ghost = EngineHost.CreateAsset("Ghost");
			ghost.AddComponent<CharacterController>();
			NetMovement netMovement = ghost.AddComponent<NetMovement>();
			ghost.AddComponent<GhostController>();
			Placeholders.Fill(ghost, true);
			return netMovement;
		}
	}
}
