using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The static data: each loader reads its table through StaticDataManager (Resources/ on a fresh
// device), raises its loaded flag and answers for an entry of the sample data; newer tables come
// from the server and are used on the next start.
public class DataTests
{
	// The start's ModeManager.Awake runs CharacterManager.Create and LoadXPDb; the flags are
	// this start's, since LevelLoader.ReLaunch lowered them.
	[Fact]
	public void TheStartLoadsTheCharacterAndXPTables()
	{
		GameStart.ToMenu();

		Assert.True(StaticDataManager.IsDataLoaded("CharacterDb") && StaticDataManager.IsDataLoaded("XPExport"));
		CharacterMeta scout = CharacterManager.GetCharacterMetaById(0);
		Assert.Equal("Scout", scout.characterName);
		Assert.Equal(new[] { 0, 2000, 5000 }, new[] { scout.GetUnlockCost(0), scout.GetUnlockCost(1), scout.GetUnlockCost(2) });
		Assert.Equal("HeavyT3", CharacterManager.GetCharacterMetaById(6).tier3MeshName);
		Assert.Equal(new[] { 1, 3, 10 }, new[] { CharacterJaltaria.GetLevelByXP(99), CharacterJaltaria.GetLevelByXP(250), CharacterJaltaria.GetMaxLevel() });
	}

	[Fact]
	public void TheStartLoadsTheItemAndEquipableTablesWithTheirNames()
	{
		GameStart.ToMenu();

		Assert.True(StaticDataManager.IsDataLoaded("InventoryDb") && StaticDataManager.IsDataLoaded("InventoryStatsDb") && StaticDataManager.IsDataLoaded("EquipableDb"));
		StatItemJaltaria blaster = InventoryManager.GetItemById(2001);
		Assert.Equal(LootItem.Rarity.RARE, blaster.LootItem.rarity);
		Assert.Equal(25, blaster.premiumPrice.IntValue);
		Assert.Equal("Blaster", LocalizationManager.Instance.GetLocalizedString(blaster.LootItem.nameKey));
		Assert.True(StaticDataManager.IsDataLoaded("JALTARIALocalizationDB"));
		Assert.Equal(5, EquipableJaltaria.GetStatIntValueFromEquipableJSON(EquipableJaltaria.GetEquipableJSONById(2101), "protectionPhysical"));
		Assert.Equal(EquipableType.ARMOR, EquipableJaltaria.GetEquipTypeForItemID(2101));
	}

	[Fact]
	public void TheStartLoadsTheLootRecipeStoreAndVendorTables()
	{
		GameStart.ToMenu();

		foreach (string flag in new[] { "LootTableDb", "LootChestDb", "RecipeDb", "StoreDb", "VendorDb" }) {
			Assert.True(StaticDataManager.IsDataLoaded(flag), flag);
		}
		// The first-time chest table drops the blueprint and, through its sub-table, the basic chest's loot.
		LootChestRecord daily = LootChest.GetLootChestByName("chest_daily");
		List<int> loot = new List<int>();
		LootTable.masterLootTableDictById[LootTable.GetLootTableIdByName(daily.firstTimeLootTable)].AddLootToList(ref loot);
		Assert.Contains(4001, loot);
		Assert.Contains(70004, loot);
		// The blueprint item names the recipe; the recipe makes the blaster from scrap and power cells.
		RecipeRecord recipe = Crafter.GetRecipeByID("rcp_blaster");
		Assert.Equal(4001, Crafter.GetRecipeItemID(recipe.id));
		Assert.Equal(3, recipe.components[3001]);
		Assert.Equal(1, recipe.products[2001]);
		Assert.Contains(InventoryManager.GetItemById(15001), StoreManager.StoreItems);
		Assert.Equal("vendor_name_gunsmith", VendorManager.GetVendorById("vendor_gunsmith").nameKey);
	}

	[Fact]
	public void TheStartLoadsTheBotWindowWidgetQuestAndAchievementTables()
	{
		GameStart.ToMenu();

		foreach (string flag in new[] { "BotDb", "WindowSet", "WidgetSet", "DailyQuests", "Achievements" }) {
			Assert.True(StaticDataManager.IsDataLoaded(flag), flag);
		}
		StatCharacter brute = new GameObject("Brute").AddComponent<StatCharacter>();
		Assert.True(BotDatabase.PopulateBotStatCharacter("Brute", brute, 3));
		Assert.Equal(180, brute.maxHealth.IntValue);
		Assert.Equal("Windows/DifficultySelectWindow", WindowDB.GetWindowPrefabPath("difficultyselectwindow"));
		Assert.Equal("Widgets/EquipSlotsWidget", WidgetDB.GetWidgetPrefabPath("EquipSlots"));
		// A new account sees the first mission's achievement, not the one that needs it first.
		List<DailyQuests.BaseQuest> achievements = DailyQuests.GetCurrentActiveAchievements();
		Assert.Contains(achievements, a => a.HowManyRewardsOfType(DailyQuests.PremiumItemID) == 10);
		Assert.DoesNotContain(achievements, a => a.HowManyRewardsOfType(DailyQuests.MoneyItemID) == 1000);
		Assert.Contains(DailyQuests.GetCurrentActiveQuests(), q => q.type == DailyQuests.DailyQuestType.COMPLETE_MISSIONS && q.HowManyRewardsOfType(DailyQuests.MoneyItemID) == 500);
	}

	// The level table is read on first use; a level waits for its prerequisite on a new account.
	[Fact]
	public void TheLevelTableGivesZonesLevelsAndPrerequisites()
	{
		GameStart.ToMenu();

		LevelLoader.ZoneDetails city = LevelLoader.GetZoneDetails("City");
		Assert.True(StaticDataManager.IsDataLoaded("LevelDb"));
		Assert.Equal(13, city.levels.Count);
		LevelDetails city2 = LevelLoader.GetLevelDetailsByKey("city2");
		Assert.Equal("city1", city2.prereqKey);
		Assert.Equal(2, city2.botStats["Brute"]);
		Assert.Equal(AccountManager.LevelType.RELAY, LevelLoader.GetLevelDetailsByKey("relay1").levelType);
		int score;
		bool played;
		Assert.NotEqual((int)LevelMeta.AvailabilityCode.PrereqNotMet, LevelMeta.CheckLevelAvailability(LevelLoader.GetLevelDetailsByKey("city0"), out score, out played));
		Assert.Equal((int)LevelMeta.AvailabilityCode.PrereqNotMet, LevelMeta.CheckLevelAvailability(city2, out score, out played));
	}

	// Every key the code passes as a literal to the localisation calls has an English text; the
	// start and loading screens' texts have a French one too, which a French device reads.
	[Fact]
	public void EveryKeyTheCodeNamesHasAnEnglishTextAndTheStartScreenAFrenchOne()
	{
		GameStart.Fresh();
		LocalizationManager.Create();
		string[] keys = Directory.GetFiles(Path.Combine(GameStart.RepoRoot, "src"), "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"(?:GetLocalizedString|GetFormattedLocalizedStringWithArgs)\(\s*([^,)]*)").Select(m => m.Groups[1].Value))
			.SelectMany(arg => Regex.Matches(arg, "\"(\\w+)\"(?!\\s*\\+)").Select(m => m.Groups[1].Value)).Distinct().ToArray();
		Assert.True(keys.Length > 200);
		Assert.Empty(keys.Where(k => LocalizationManager.Instance.GetLocalizedString(k, null) == null));

		LocalizationManager.Instance.SetCultureFromLanguage(SystemLanguage.French);
		Assert.Equal("En attente des données du compte", LocalizationManager.Instance.GetLocalizedString("key_waiting_for_account_data"));
		Assert.Equal("Tower Top", LocalizationManager.Instance.GetLocalizedString("level_name_city20"));
	}

	// A mission event overrides its design constants while its mission runs, and only for its level.
	[Fact]
	public void AnEventOverridesADesignConstantWhileActive()
	{
		GameStart.ToMenu();
		EventManager.LoadEventData();
		Assert.True(StaticDataManager.IsDataLoaded("EventDb"));

		EventManager.ActivateMissionEvents("city1");
		Assert.Null(EventManager.activeMissionEvent);
		EventManager.ActivateMissionEvents("city2");
		Assert.Equal(3000, AccountManager.GetDesignConstantInt("ScoreStarBonus", 0));
		EventManager.DeactivateMissionEvents();
		Assert.Equal(2000, AccountManager.GetDesignConstantInt("ScoreStarBonus", 0));
	}

	// Tables the menus load when opened: relays, sign-in rewards, leaderboard rewards.
	[Fact]
	public void TheRelaySignInAndLeaderboardRewardTablesLoadOnUse()
	{
		GameStart.ToMenu();
		RelayManager.LoadRelayData();
		DailyRewardManager.LoadDailyRewardData();
		LeaderboardManager.LoadLeaderboardRewardData();

		foreach (string flag in new[] { "relayDb", "DailySignInRewardsDB", "JALTARIALeaderboardRewardsDB" }) {
			Assert.True(StaticDataManager.IsDataLoaded(flag), flag);
		}
		Assert.Equal(new[] { "relay1", "relay2" }, RelayManager.GetRelayForLevelKey("relay2").levelKeys);
		Assert.NotNull(RelayManager.GetCurrentRelayMode());
		DailyRewardRecord reward = DailyRewardManager.GetRewardForDate(new DateTime(2026, 3, 2));
		Assert.Equal(3001, reward.itemID);
		Assert.Equal(5, reward.quantity);
		// A rank tier wins over a percentile one; a rank outside the rank tiers gets its percentile's.
		Assert.Equal(50, LeaderboardManager.GetLeaderboardRewardsForRank(LeaderboardManager.LeaderboardType.CAMPAIGN, 8, 100).rewards[1501]);
		Assert.Equal(2000, LeaderboardManager.GetLeaderboardRewardsForRank(LeaderboardManager.LeaderboardType.CAMPAIGN, 15, 200).rewards[1001]);
		Assert.Null(LeaderboardManager.GetLeaderboardRewardsForRank(LeaderboardManager.LeaderboardType.CAMPAIGN, 50, 100));
	}

	// The server has a newer character table: it is fetched, kept with its version in the cookie,
	// and read instead of the installed one on the next start.
	[Fact]
	public void NewerServerDataIsFetchedAndUsedOnTheNextStart()
	{
		string table = File.ReadAllText(Path.Combine(GameStart.RepoRoot, "Resources", "CharacterDb.json")).Replace("\"Heavy\"", "\"Heavy Mk2\"");
		using (GameServer.Server server = ServerWith("{\"CharacterDb\": 2}", table)) {
			StartOn(server);
			GameStart.Until(Loaded);
			Settle();
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "CharacterDb.json")));
			int fetches = server.Commands.Count(c => c == "GetStaticDataFiles");
			Assert.True(fetches > 0);
			Assert.Equal("Heavy", CharacterManager.GetCharacterMetaById(6).characterName);

			LevelLoader.ReLaunch();
			GameStart.Until(Loaded);
			Settle();
			Assert.Equal("Heavy Mk2", CharacterManager.GetCharacterMetaById(6).characterName);
			Assert.Equal(fetches, server.Commands.Count(c => c == "GetStaticDataFiles"));
		}
	}

	// A cached table older than the installed one (no versions kept for it) is dropped at the start.
	[Fact]
	public void ACachedTableOlderThanTheInstalledOneIsDropped()
	{
		NewDevice();
		string cached = Path.Combine(Application.persistentDataPath, "CharacterDb.json");
		File.WriteAllText(cached, "{\"metas\": {}}");
		LevelLoader.ReLaunch();
		GameStart.Until(Loaded);

		Assert.False(File.Exists(cached));
		Assert.Equal("Heavy", CharacterManager.GetCharacterMetaById(6).characterName);
	}

	// A server that no longer serves this build asks for the upgrade: no account, no data fetch, OK quits.
	[Fact]
	public void AnOutdatedBuildIsToldToUpgrade()
	{
		using (GameServer.Server server = ServerWith("{\"MinClientVersionCode\": 99999999, \"CharacterDb\": 2}", null)) {
			StartOn(server);
			GameStart.Until(() => MenuUIManager.Instance != null);
			Settle();

			Assert.NotEqual(AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED, AccountManager.Instance.State);
			Assert.DoesNotContain("GetStaticDataFiles", server.Commands);
			MenuUIManager.Instance.msgBox.HandleOKClick();
			Assert.True(EngineHost.QuitRequested);
		}
	}

	// The account's level records in the bulk form: named columns, rows of cells, a null cell
	// keeping the field's default; "Inter" records are plain statuses.
	[Fact]
	public void TheAccountReadsBulkLevelRecords()
	{
		GameStart.ToMenu();
		AccountManager.Instance.FromJSON(new JSONObject("{\"levels\": {"
			+ "\"Scored\": {\"Columns\": [\"levelkey\", \"score\", \"instockcount\"], \"Rows\": [[\"city0\", 120, null], [\"city1\", 80, 0]]},"
			+ "\"Inter\": {\"Columns\": [\"levelkey\", \"instockcount\"], \"Rows\": [[\"relay1\", 0]]}}}"));

		Assert.Equal(120, AccountManager.Instance.GetScoreForLevel("city0"));
		Assert.Equal(1, AccountManager.Instance.GetLevelStatusForLevel("city0").inStockCount);
		Assert.Equal(0, AccountManager.Instance.GetLevelStatusForLevel("city1").inStockCount);
		Assert.IsNotType<Level.ScoredLevelStatus>(AccountManager.Instance.GetLevelStatusForLevel("relay1"));
	}

	// A new device runs a new process: no data versions are known before its cookie is read.
	static void NewDevice()
	{
		GameStart.Fresh();
		StaticDataManager.ClientDataVersions = null;
		StaticDataManager.ClientLastDataServer = null;
	}

	static bool Loaded()
	{
		return AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED
			&& MenuManager.Instance != null && MenuManager.Instance.Player != null;
	}

	// A server stand-in reporting these data versions, its Resources holding this character table.
	static GameServer.Server ServerWith(string dataVersions, string characterDb)
	{
		string resources = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"), "Resources");
		Directory.CreateDirectory(resources);
		File.WriteAllText(Path.Combine(resources, "DataVersions.json"), dataVersions);
		if (characterDb != null) {
			File.WriteAllText(Path.Combine(resources, "CharacterDb.json"), characterDb);
		}
		GameServer.Server server = new GameServer.Server(0, Path.GetDirectoryName(resources));
		server.Start();
		return server;
	}

	// A second of frames, then until no request waits: the server's replies so far are handled.
	static void Settle()
	{
		EngineHost.RunUntil(() => false, 1f);
		GameStart.Until(() => ClientRequests.Instance != null && !ClientRequests.Instance.IsWaitingOnResponses());
	}

	// A fresh device starting against this server, until the server has its ServerUpdate.
	static void StartOn(GameServer.Server server)
	{
		NewDevice();
		ClientRequests.serverUrlSetting = server.Url;
		LevelLoader.ReLaunch();
		GameStart.Until(() => server.Commands.Contains("ServerUpdate"));
	}
}
