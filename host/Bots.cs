using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Host
{
	// The bot prefabs the rooms' factories spawn, one for each bot of BotDb, named after it (BotDb
	// gives the bot and its weapons their stats by these names): the bot's NPCController class, its
	// mover, stats and mesh, its weapons as children, and a BehaviorTree running the bot's tree asset
	// (Resources/Behaviors/<bot>.json) over and over. The bot meta data placeholder gets each bot's
	// loot table and boss flag from BotDb.
	public static class Bots
	{
		class Kind
		{
			public Type controller;
			public string[] weapons;
			public Type[] weaponTypes;
		}

		static readonly Dictionary<string, Kind> Kinds = new Dictionary<string, Kind> {
			{ "Grunt", new Kind { controller = typeof(ScoutController), weapons = new[] { "GruntGun" }, weaponTypes = new[] { typeof(WeaponBeam) } } },
			{ "Brute", new Kind { controller = typeof(BeetleBotController), weapons = new[] { "BruteFists" }, weaponTypes = new[] { typeof(WeaponBase) } } },
			{ "Bat", new Kind { controller = typeof(BatBotController), weapons = new[] { "BatZapper" }, weaponTypes = new[] { typeof(WeaponBase) } } },
			{ "Warden", new Kind { controller = typeof(BossController), weapons = new[] { "WardenBeam", "WardenSlam" }, weaponTypes = new[] { typeof(WeaponBeam), typeof(WeaponBase) } } },
		};

		// The player's layer (PlayerController.LayerMask): what the bots' beams hit.
		public const int PlayerLayer = 8;

		static readonly Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();

		public static void Install()
		{
			JSONObject botDb = new JSONObject(Resources.Load<TextAsset>("BotDb").text);
			List<BotMetaData.BotMetaDataEntry> entries = new List<BotMetaData.BotMetaDataEntry>();
			for (int i = 0; i < botDb.keys.Count; i++) {
				BotMetaData.BotMetaDataEntry entry = new BotMetaData.BotMetaDataEntry();
				entry.name = botDb.keys[i];
				entry.lootTable = JsonUtils.GetFieldStringFromJSON(botDb.list[i], "lootTable", string.Empty);
				entry.isBoss = botDb.list[i].GetField("isBoss") != null && botDb.list[i].GetField("isBoss").b;
				entry.aliases = new string[0];
				entries.Add(entry);
			}
			Resources.Load<BotMetaData>("Placeholders/BotMetaData").metaDataEntries = entries.ToArray();
		}

		public static Transform Prefab(string botName)
		{
			Transform prefab;
			if (prefabs.TryGetValue(botName, out prefab) && prefab != null) {
				return prefab;
			}
			Kind kind;
			if (!Kinds.TryGetValue(botName, out kind)) {
				Debug.LogWarning("host: no bot prefab for " + botName);
				return null;
			}
			GameObject bot = EngineHost.CreateAsset(botName);
			bot.AddComponent<CharacterController>();
			bot.AddComponent<StatCharacterJaltaria>();
			NPCController controller = (NPCController)Placeholders.Add(bot, kind.controller);
			controller.team = Team.BOT;
			controller.mesh = EngineHost.CreateAsset("Mesh");
			controller.mesh.AddComponent<MeshRenderer>();
			controller.mesh.transform.SetParent(bot.transform, false);
			controller.peripheralVisionDot = -1f;
			BossController boss = controller as BossController;
			if (boss != null) {
				boss.components = new BossComponent[0];
			}
			controller.weaponSlots = new WeaponBase[kind.weapons.Length];
			for (int i = 0; i < kind.weapons.Length; i++) {
				GameObject weapon = EngineHost.CreateAsset(kind.weapons[i]);
				weapon.transform.SetParent(bot.transform, false);
				weapon.AddComponent<StatWeaponJaltaria>();
				controller.weaponSlots[i] = (WeaponBase)Placeholders.Add(weapon, kind.weaponTypes[i]);
				WeaponBeam beam = controller.weaponSlots[i] as WeaponBeam;
				if (beam != null) {
					beam.beamPrefab = Beam(kind.weapons[i]);
				}
			}
			BehaviorTree tree = bot.AddComponent<BehaviorTree>();
			tree.ExternalBehavior = Resources.Load<ExternalBehavior>("Behaviors/" + botName);
			tree.ExternalBehavior.serialization = Resources.Load<TextAsset>("Behaviors/" + botName);
			tree.RestartWhenComplete = true;
			prefabs[botName] = bot.transform;
			return bot.transform;
		}

		// The beam a beam weapon spawns: its line, cast against the player.
		static BeamBase Beam(string weaponName)
		{
			GameObject beam = EngineHost.CreateAsset(weaponName + "Beam");
			BeamBase beamBase = beam.AddComponent<BeamBase>();
			beamBase.collisionLayerMask = 1 << PlayerLayer;
			GameObject line = EngineHost.CreateAsset("Line");
			line.transform.SetParent(beam.transform, false);
			beamBase.beamPrefab = line.AddComponent<LineRenderer>();
			return beamBase;
		}
	}
}
