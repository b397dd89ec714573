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
	// it keeps the last two picked from coming again) and a checkpoint room.
	public static class Levels
	{
		public const string Bundle = "Rooms";
		public static readonly string[] SegmentNames = { "Room1", "Room2" };
		public const string EndlessStart = "EndlessStart";
		public static readonly string[] EndlessRuns = { "EndlessRun1", "EndlessRun2", "EndlessRun3" };
		public const string EndlessCheckpoint = "EndlessCheckpoint";

		// Room size along x; the next room is placed at the first room's doorway.
		const float RoomLength = 20f;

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
			} else if (name == EndlessStart || name == EndlessCheckpoint || EndlessRuns.Contains(name)) {
				Room(asset, name == EndlessStart, name == EndlessCheckpoint).isCheckpointSegment = name == EndlessCheckpoint;
			}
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
			volume.AddComponent<BoxCollider>().size = new Vector3(RoomLength, RoomLength, RoomLength);
			volume.AddComponent<CameraVolume>();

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

		// The mission's player: the parts of the menu's player, tagged as the player.
		static PlayerController PlayerPrefab()
		{
			GameObject player = EngineHost.CreateAsset("Player");
			player.tag = "Player";
			return Scenes.PlayerParts(player);
		}
	}
}
