using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Basic.Math;
using BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The bots job: a room's BotFactory spawns its bots (stats from BotDb), the player entering the
// room turns their AI on, their behaviour-tree tasks act on them, and they die, score and go back
// to the "Bots" pool.
public class BotTests
{
	[Fact]
	public void ARoomsBotFollowsItsTreeWhileThePlayerIsInTheRoomAndDespawnsWhenKilled()
	{
		StartGame();
		int exceptions = EngineHost.ExceptionCount;
		GameObject room = Room(out CameraVolume volume);
		BotFactory factory = Factory(room, BotPrefab("Grunt", Team.BOT), Vector3.zero);
		int died = 0;
		factory.onDied += () => died++;
		LevelSegment segment = room.AddComponent<LevelSegment>();
		segment.Init(false);
		NPCController bot = factory.gameObjectList[0].GetComponent<NPCController>();
		Assert.Equal(40, bot.Health); // Grunt's maxHealth in BotDb
		Vector3 point = new Vector3(3f, 0f, 0f);
		BehaviorTree tree = bot.GetComponent<BehaviorTree>();
		tree.AddTask(NewTask<MoveToPoint>());
		tree.SetVariableValue("point", point);

		EngineHost.RunFrames(30);
		Assert.False(bot.IsAIEnabled);
		Assert.Equal(Vector3.zero, bot.transform.position);
		PlayerMoves(null, volume);
		GameStart.Until(() => bot.MovementState == NPCController.NPCMovementState.IDLE && Vector3.Distance(bot.transform.position, point) <= 0.2f, 5f);

		bot.TakeDamage(null, StatWeapon.DamageTypes.NONE, 40);
		Assert.True(bot.IsDead);
		Assert.False(bot.IsAIEnabled);
		Assert.Equal(1, died);
		Assert.Empty(factory.gameObjectList);
		GameStart.Until(() => !bot.gameObject.activeSelf);
		Assert.Equal("Bots", bot.transform.parent.name);
		Assert.Equal(1, GameManager.Instance.BotsKilled);

		// A revive plays the room again as PlayerController.OnRevive does: the kill is taken back
		// and the new bot, whole, thinks at once while the player is in the room, until he leaves.
		GameManager.Instance.ResetFurtherestRoomBotKills();
		segment.CleanUp();
		segment.ResetRuntime();
		segment.Init(true);
		Assert.Equal(0, GameManager.Instance.BotsKilled);
		NPCController again = factory.gameObjectList[0].GetComponent<NPCController>();
		Assert.Equal(40, again.Health);
		Assert.True(again.IsAIEnabled);
		PlayerMoves(volume, null);
		Assert.False(again.IsAIEnabled);
		Assert.Equal(exceptions, EngineHost.ExceptionCount);
	}

	// A weapon's hit falls off with range; unhittable takes nothing unless resistances are
	// skipped; only a bot that counts as a kill adds to the score.
	[Fact]
	public void DamageFallsOffWithRangeSparesTheUnhittableAndOnlyCountedKillsScore()
	{
		StartGame();
		Transform gunner = BotPrefab("Grunt", Team.BOT);
		GameObject gun = EngineHost.CreateAsset("GruntGun");
		gun.transform.SetParent(gunner, false);
		gun.AddComponent<StatWeaponJaltaria>();
		gunner.GetComponent<NPCController>().weaponSlots = new WeaponBase[] { gun.AddComponent<WeaponBase>() };
		NPCController shooter = Spawn(gunner, Vector3.zero);
		NPCController target = Spawn(BotPrefab("Grunt", Team.BOT), new Vector3(6f, 0f, 0f));
		NPCController minion = Spawn(BotPrefab("Grunt", Team.BOT), new Vector3(0f, 0f, 6f));
		minion.countsAsBotKill = false;

		// GruntGun: damage 5, range 12, no effective range: at 6 units half of it, rounded up.
		Assert.Equal(3, shooter.weaponSlots[0].CalcDamage(target.Stats, 1f));
		Assert.Equal(37, target.Health);
		Assert.Equal(3, target.DamageCounter);
		target.Stats.unhittable.IntAdd = 1;
		target.TakeDamage(null, StatWeapon.DamageTypes.NONE, 10);
		Assert.Equal(37, target.Health);
		target.TakeDamage(null, StatWeapon.DamageTypes.NONE, 50, true);
		Assert.Equal(0, target.Health);
		Assert.True(target.IsDead);
		target.TakeDamage(null, StatWeapon.DamageTypes.NONE, 5, true); // the dead don't die twice
		minion.Kill();

		GameManager game = GameManager.Instance;
		Assert.Equal(1, game.BotsKilled);
		Assert.Equal(game.botScorePerLevel * (1 + target.Stats.level), game.BotScore);
	}

	// An auto-firing gun fired with its clip spent reloads, then fires one cycle: its shots
	// come one fire interval apart, as before the reload.
	[Fact]
	public void AGunFiredWithItsClipSpentReloadsThenFiresAtItsInterval()
	{
		StartGame();
		Transform gunner = BotPrefab("Grunt", Team.BOT);
		GameObject gun = EngineHost.CreateAsset("AutoGun");
		gun.transform.SetParent(gunner, false);
		StatWeaponJaltaria stats = gun.AddComponent<StatWeaponJaltaria>();
		stats.ammoCount = 2;
		stats.canAutoFire = true;
		stats.statIntSerializable = new List<StatBase.SerializableIntStat> {
			new StatBase.SerializableIntStat(StatWeapon.ammoCostLabel.hash, 1, 0),
		};
		stats.statFloatSerializable = new List<StatBase.SerializableFloatStat> {
			new StatBase.SerializableFloatStat(StatWeapon.fireIntervalLabel.hash, 0.5f, 0f),
			new StatBase.SerializableFloatStat(StatWeapon.reloadTimeLabel.hash, 0.5f, 0f),
		};
		gunner.GetComponent<NPCController>().weaponSlots = new WeaponBase[] { gun.AddComponent<WeaponBase>() };
		WeaponBase weapon = Spawn(gunner, Vector3.zero).weaponSlots[0];
		int shots = 0;
		weapon.OnWeaponShot += (w, count) => shots++;
		EngineHost.RunFrames(1);

		Assert.True(weapon.FireWeapon());
		GameStart.Until(() => shots == 2 && weapon.IsReadyToFire, 2f);
		Assert.True(weapon.FireWeapon());
		GameStart.Until(() => shots >= 3, 2f);
		EngineHost.RunFrames(15);
		Assert.Equal(3, shots);
		GameStart.Until(() => shots == 4, 1f);
	}

	// SelectCombatTarget takes, among the enemy team in sight, the highest priority, then the
	// nearest; DistanceFromCombatTarget reads the chosen one.
	[Fact]
	public void TheBotTargetsTheSeenEnemyOfHighestPriorityThenTheNearest()
	{
		StartGame();
		NPCController bot = Spawn(BotPrefab("Grunt", Team.BOT), Vector3.zero);
		NPCController far = Spawn(BotPrefab("Brute", Team.PLAYER), new Vector3(0f, 0f, 8f));
		NPCController near = Spawn(BotPrefab("Brute", Team.PLAYER), new Vector3(0f, 0f, 5f));
		Spawn(BotPrefab("Grunt", Team.BOT), new Vector3(0f, 0f, 1f)); // a fellow bot is no target
		NPCController behind = Spawn(BotPrefab("Brute", Team.PLAYER), new Vector3(0f, 0f, -5f));
		behind.targetPriority = 5; // out of aggro range and behind: not seen
		SelectCombatTarget select = Add<SelectCombatTarget>(bot);
		DistanceFromCombatTarget within6 = Add<DistanceFromCombatTarget>(bot);
		within6.operation = FloatComparison.Operation.LessThan;
		bot.GetComponent<BehaviorTree>().SetVariableValue("value", 6f);
		bot.GetComponent<BehaviorTree>().EnableBehavior();

		Assert.Equal(TaskStatus.Success, select.OnUpdate());
		Assert.Same(near, bot.CombatTarget);
		Assert.Equal(TaskStatus.Success, within6.OnUpdate());

		far.targetPriority = 1;
		Assert.Equal(TaskStatus.Success, select.OnUpdate());
		Assert.Same(far, bot.CombatTarget);
		Assert.Equal(TaskStatus.Failure, within6.OnUpdate());

		far.Kill();
		near.Kill();
		Assert.Equal(TaskStatus.Failure, select.OnUpdate());
		Assert.False(bot.HasCombatTarget);
		Assert.Equal(TaskStatus.Failure, within6.OnUpdate());
	}

	// A room's BotEventActivator sends its event to the factory's bots as a tree variable; the
	// phase conditionals read the phase and the time in it, which runs only with the AI on.
	[Fact]
	public void PhaseConditionalsReadThePhaseAndItsTimeSetThroughABotEvent()
	{
		StartGame();
		GameObject room = Room(out CameraVolume volume);
		BotFactory factory = Factory(room, BotPrefab("Grunt", Team.BOT), Vector3.zero);
		GameObject switchObject = new GameObject("Switch");
		switchObject.SetActive(false);
		switchObject.transform.SetParent(room.transform, false);
		BotEventActivator activator = switchObject.AddComponent<BotEventActivator>();
		activator.targetFactory = factory;
		activator.activateSounds = new SoundCue[0];
		activator.dectivateSounds = new SoundCue[0];
		activator.activateBotEvent = "value";
		activator.activateBotEventParam = 1f;
		switchObject.SetActive(true);
		room.AddComponent<LevelSegment>().Init(false);
		NPCController bot = factory.gameObjectList[0].GetComponent<NPCController>();
		IsInPhase inPhase = Add<IsInPhase>(bot);
		IsInPhase otherPhase = Add<IsInPhase>(bot);
		otherPhase.invertedCheck = true;
		CheckTimeInPhase settled = Add<CheckTimeInPhase>(bot);
		settled.operation = FloatComparison.Operation.GreaterThanOrEqualTo;
		BehaviorTree tree = bot.GetComponent<BehaviorTree>();
		tree.SetVariableValue("phase", 2);
		tree.SetVariableValue("value", 100f);
		activator.Activate();
		tree.EnableBehavior();

		Assert.Equal(TaskStatus.Failure, inPhase.OnUpdate());
		Assert.Equal(TaskStatus.Success, otherPhase.OnUpdate());
		bot.CurrentPhase = 2;
		Assert.Equal(TaskStatus.Success, inPhase.OnUpdate());
		Assert.Equal(TaskStatus.Failure, otherPhase.OnUpdate());

		EngineHost.RunFrames(70);
		Assert.Equal(TaskStatus.Failure, settled.OnUpdate());
		PlayerMoves(null, volume);
		EngineHost.RunFrames(70);
		Assert.Equal(TaskStatus.Success, settled.OnUpdate());
		bot.CurrentPhase = 3;
		Assert.Equal(TaskStatus.Failure, settled.OnUpdate());
	}

	// A beetle hit while the player's super jetpack fires flips over (phase 3) and ends with
	// Success the Interrupt tasks its tree registered, so the tree goes on.
	[Fact]
	public void ABeetleHitByTheFiringSuperJetpackFlipsAndEndsItsTreesInterrupts()
	{
		GameStart.ToMenu();
		PlayerController player = MenuManager.Instance.Player;
		GameStart.Until(() => player.JetPackSuper != null);
		BotFactory factory = Factory(new GameObject("Spawn"), BotPrefab<BeetleBotController>("Grunt", Team.BOT), Vector3.zero);
		factory.Activate();
		BeetleBotController beetle = factory.gameObjectList[0].GetComponent<BeetleBotController>();
		Interrupt guard = new Interrupt();
		Add<BeetleBotSetFlipInteruptions>(beetle).interruptTasks = new Interrupt[] { guard };
		beetle.GetComponent<BehaviorTree>().AddTask(guard);
		Reached after = Add<Reached>(beetle);
		factory.EnableAI(true);

		beetle.TakeDamage(player.Stats, StatWeapon.DamageTypes.NONE, 1);
		EngineHost.RunFrames(5);
		Assert.Equal(0, beetle.CurrentPhase);
		Assert.False(after.started);
		Assert.True(player.JetPackSuper.FireWeapon());
		beetle.TakeDamage(player.Stats, StatWeapon.DamageTypes.NONE, 1);
		Assert.Equal(3, beetle.CurrentPhase);
		GameStart.Until(() => after.started, 1f);
		Assert.Equal(38, beetle.Health);
	}

	// A looping tree waits for a posture each time round: a wait that timed out once waits its
	// whole timeout again the next time.
	[Fact]
	public void AWaitForPostureThatTimedOutWaitsAgainWhenTheTreeLoops()
	{
		StartGame();
		NPCController bot = Spawn(BotPrefab("Grunt", Team.BOT), Vector3.zero);
		WaitForPosture wait = Add<WaitForPosture>(bot);
		wait.posture = CharacterPosture.STUNNED;
		wait.timeout = 0.5f;
		Reached after = Add<Reached>(bot);
		BehaviorTree tree = bot.GetComponent<BehaviorTree>();
		tree.RestartWhenComplete = true;
		tree.EnableBehavior();

		GameStart.Until(() => after.started, 1f);
		after.started = false;
		EngineHost.RunFrames(10);
		Assert.False(after.started);
		GameStart.Until(() => after.started, 1f);
	}

	// A cannon bot stunned again while stunned (two stuns overlapping) gets back the posture it
	// had before the first one once both have ended.
	[Fact]
	public void ACannonBotStunnedTwiceGetsItsPostureBackWhenBothStunsEnd()
	{
		StartGame();
		int exceptions = EngineHost.ExceptionCount;
		BotFactory factory = Factory(new GameObject("Spawn"), BotPrefab<CannonBotController>("Grunt", Team.BOT), Vector3.zero);
		factory.Activate();
		NPCController bot = factory.gameObjectList[0].GetComponent<NPCController>();
		factory.EnableAI(true);
		CharacterPosture before = bot.Posture;

		bot.Stats.stunCounter.IntAdd += 1;
		bot.Stats.stunCounter.IntAdd += 1;
		Assert.Equal(CharacterPosture.STUNNED, bot.Posture);
		bot.Stats.stunCounter.IntAdd -= 1;
		bot.Stats.stunCounter.IntAdd -= 1;
		Assert.Equal(before, bot.Posture);
		Assert.Equal(exceptions, EngineHost.ExceptionCount);
	}

	// A mission from the map holds the level's bots in its rooms (BotDb's prefabs, a
	// factory for each kind, shared out over the rooms). A bot of the player's room runs its tree:
	// it picks the player once in sight, walks up to him, turns to him and fires its beam, which
	// hurts him.
	[Fact]
	public void AMissionsRoomsHoldTheLevelsBotsWhoseTreesHuntAndShootThePlayer()
	{
		MissionTests.StartMission("city0");
		LevelSegment[] rooms = Rooms();
		Assert.Equal(new[] { "Grunt" }, BotNames(rooms[0]));
		Assert.Equal(new[] { "Bat", "Grunt", "Grunt" }, BotNames(rooms[1]));
		Assert.Equal(LevelLoader.Level.botCount, rooms.Sum(r => BotNames(r).Length));
		NPCController grunt = Assert.IsType<ScoutController>(rooms[0].GetComponentInChildren<NPCController>());
		Assert.True(grunt.IsAIEnabled);
		Assert.False(grunt.HasCombatTarget);

		PlayerController player = GameManager.Instance.Player;
		int health = player.Health;
		Vector3 post = grunt.transform.position;
		player.transform.position = post + new Vector3(-9f, 0f, 0f);
		GameStart.Until(() => player.Health < health, 5f);
		Assert.Same(player, grunt.CombatTarget);
		Assert.InRange(grunt.transform.position.x, post.x - 4f, post.x - 2f);
		Assert.True(grunt.transform.forward.x < -0.98f);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// The player's dashes (a swipe) hit the bot they pass with his weapon; killed, it adds
	// to BotScore and drops its loot, which the summary counts and its loot window lists.
	[Fact]
	public void ThePlayersDashesKillABotForBotScoreAndLootTheSummaryShows()
	{
		MissionTests.StartMission("city0");
		NPCController grunt = Rooms()[0].GetComponentInChildren<NPCController>();
		PlayerController player = GameManager.Instance.Player;
		int level = grunt.Stats.level;
		for (int dash = 0; dash < 3; dash++) {
			player.transform.position = grunt.transform.position + new Vector3(-3f, 0f, 0f);
			int health = grunt.Health;
			Swipe(new Vector2(100f, 0f));
			GameStart.Until(() => player.JetPackBasic.CurrentState != WeaponBase.WeaponState.FIRING, 2f);
			Assert.True(grunt.Health < health);
		}
		Assert.True(grunt.IsDead);
		GameManager game = GameManager.Instance;
		Assert.Equal(1, game.BotsKilled);
		Assert.Equal(game.botScorePerLevel * (1 + level), game.BotScore);
		Assert.Contains(LootManager.Instance.SavedLoot, loot => loot.LootItem.name == "Scrap Metal");

		MissionTests.EnterFinalCheckpoint();
		MissionSummary summary = Object.FindObjectOfType<MissionSummary>();
		GameStart.Until(() => summary.nextButton.interactable);
		Assert.Equal("1/" + LevelLoader.Level.botCount, summary.botKillsValueText.text);
		summary.OnNextButtonTouch();
		LootSummaryWindow window = null;
		GameStart.Until(() => (window = Object.FindObjectOfType<LootSummaryWindow>()) != null);
		Assert.Contains(window.scrollingLootList.ListItems.OfType<InventoryListItem>(), row => row.Item.LootItem.name == "Scrap Metal");
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// The boss level's last room holds its boss, whose tree fires its beam at the player
	// and, once the boss is down to half its health, turns to phase 2: it charges in and slams.
	[Fact]
	public void TheBossLevelsBossFightsInPhasesByItsTree()
	{
		MissionTests.StartMission("city2");
		LevelSegment room = Rooms()[1];
		BossController boss = room.GetComponentsInChildren<BossController>().Single();
		Assert.True(BotDatabase.botMetaData.IsBoss("Warden"));
		List<WeaponBase> hits = new List<WeaponBase>();
		foreach (WeaponBase weapon in boss.weaponSlots) {
			weapon.OnWeaponDamagedTarget += (owner, w, hit, amount, source) => hits.Add(w);
		}
		PlayerController player = GameManager.Instance.Player;
		player.transform.position = boss.transform.position + new Vector3(-8f, 0f, 0f);
		MissionTests.Trigger(player.CameraVolumeController, room.cameraVolumes[0].GetComponent<Collider>());
		Assert.True(boss.IsAIEnabled);
		GameStart.Until(() => hits.Count > 0, 5f);
		Assert.Equal(new[] { boss.weaponSlots[0] }, hits.Distinct());
		Assert.Equal(0, boss.CurrentPhase);

		Vector3 post = boss.transform.position;
		boss.TakeDamage(player.Stats, StatWeapon.DamageTypes.NONE, boss.MaxHealth / 2, true);
		GameStart.Until(() => boss.CurrentPhase == 2 && hits.Contains(boss.weaponSlots[1]), 10f);
		Assert.True(Vector3.Distance(boss.transform.position, player.transform.position) < 3f);
		Assert.True(boss.transform.position.x < post.x - 4f);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// The last room of city2 holds its bots, the Warden last, before its finish: the player's
	// dashes from the room's start hit the Warden before he enters the checkpoint, and the level
	// completes there.
	[Fact]
	public void InCity2ThePlayersDashesReachTheWardenBeforeTheFinish()
	{
		MissionTests.StartMission("city2");
		LevelSegment room = Rooms()[1];
		BossController boss = room.GetComponentsInChildren<BossController>().Single();
		Checkpoint finish = room.GetComponentInChildren<Checkpoint>();
		PlayerController player = GameManager.Instance.Player;
		player.transform.position = room.startPoint.position;
		MissionTests.Trigger(player.CameraVolumeController, room.cameraVolumes[0].GetComponent<Collider>());
		int health = -1; // the Warden's when the player enters the checkpoint
		for (int dash = 0; dash < 8 && health < 0; dash++) {
			Swipe(new Vector2(100f, 0f));
			// the physics engine's part: the player's collider entering the checkpoint's trigger
			GameStart.Until(() => {
				if (health < 0 && player.GetComponent<Collider>().bounds.Intersects(finish.GetComponent<Collider>().bounds)) {
					Assert.Equal(GameManager.GameState.RUNNING, GameManager.Instance.CurrentGameState);
					health = boss.Health;
					MissionTests.Trigger(finish, player.GetComponent<Collider>());
				}
				return player.JetPackBasic.CurrentState != WeaponBase.WeaponState.FIRING;
			}, 2f);
		}
		Assert.InRange(health, 0, boss.MaxHealth - 1);
		Assert.Equal(GameManager.GameState.MISSION_COMPLETE, GameManager.Instance.CurrentGameState);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// ---- helpers ----

	// The level's rooms, in their order.
	static LevelSegment[] Rooms()
	{
		return Object.FindObjectsOfType<LevelSegment>().OrderBy(r => r.transform.position.x).ToArray();
	}

	static string[] BotNames(LevelSegment room)
	{
		return room.GetComponentsInChildren<NPCController>().Select(b => SceneUtils.RemoveInstanceArtifactsFromName(b.name)).OrderBy(n => n).ToArray();
	}

	// A finger swiping across the screen by offset (in pixels), over three frames.
	static void Swipe(Vector2 offset)
	{
		Vector2 start = new Vector2(200f, 300f);
		EngineHost.Touch(0, start, TouchPhase.Began);
		EngineHost.RunFrames(1);
		EngineHost.Touch(0, start + offset, TouchPhase.Moved);
		EngineHost.RunFrames(1);
		EngineHost.Touch(0, start + offset, TouchPhase.Ended);
		EngineHost.RunFrames(1);
	}

	class Reached : Action
	{
		public bool started;
		public override void OnStart() { started = true; }
	}

	// The menu, then the Game scene (its GameManager); no level is loaded.
	static void StartGame()
	{
		GameStart.ToMenu();
		SceneManager.LoadScene("Game");
		GameStart.Until(() => GameManager.Instance != null && EngineHost.ActiveScene == "Game");
	}

	// A bot prefab named after its BotDb entry; the prefab's own stats make it float.
	static Transform BotPrefab(string name, Team team)
	{
		return BotPrefab<BoatBotController>(name, team);
	}

	static Transform BotPrefab<T>(string name, Team team) where T : NPCController
	{
		GameObject prefab = EngineHost.CreateAsset(name);
		prefab.AddComponent<CharacterController>();
		StatCharacterJaltaria stats = prefab.AddComponent<StatCharacterJaltaria>();
		stats.statFloatSerializable = new List<StatBase.SerializableFloatStat> {
			new StatBase.SerializableFloatStat(StatCharacter.gravityScaleLabel.hash, 0f, 0f),
		};
		prefab.AddComponent<T>().team = team;
		prefab.AddComponent<BehaviorTree>();
		return prefab.transform;
	}

	// A room with a camera volume; a LevelSegment added after its factories finds them.
	static GameObject Room(out CameraVolume volume)
	{
		GameObject room = new GameObject("Room");
		GameObject volumeObject = new GameObject("CameraVolume");
		volumeObject.transform.SetParent(room.transform, false);
		volumeObject.AddComponent<BoxCollider>();
		volume = volumeObject.AddComponent<CameraVolume>();
		return room;
	}

	static BotFactory Factory(GameObject parent, Transform prefab, Vector3 position)
	{
		GameObject factoryObject = new GameObject("BotFactory");
		factoryObject.transform.SetParent(parent.transform, false);
		factoryObject.transform.position = position;
		BotFactory factory = factoryObject.AddComponent<BotFactory>();
		factory.prefab = prefab;
		factory.patrolLocations = new NavPoint[0];
		return factory;
	}

	static NPCController Spawn(Transform prefab, Vector3 position)
	{
		BotFactory factory = Factory(new GameObject("Spawn"), prefab, position);
		factory.Activate();
		return factory.gameObjectList[0].GetComponent<NPCController>();
	}

	// Task classes have private constructors: the tree designer makes them.
	static T NewTask<T>() where T : Task
	{
		return (T)System.Activator.CreateInstance(typeof(T), true);
	}

	static T Add<T>(NPCController bot) where T : Task
	{
		T task = NewTask<T>();
		bot.GetComponent<BehaviorTree>().AddTask(task);
		return task;
	}

	// The player's camera volume controller reports that the player crossed into another volume.
	static void PlayerMoves(CameraVolume from, CameraVolume to)
	{
		typeof(GameManager).GetMethod("OnPlayerCameraVolumeChanged", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(GameManager.Instance, new object[] { from, to });
	}
}
