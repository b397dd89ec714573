using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs the sample data makes reachable, each from the menu as a user reaches it:
// the zones and elite mode unlock, a level offers its difficulties, the daily challenge plays,
// a mission's loot gives XP, a refused request's box shows its text, a second voice pack is chosen.
public class SampleDataTests
{
	// The map's zone buttons: Forest opens once its first level can be played (after city20),
	// Industrial after Forest's last; elite mode once city20 is played, and then the elite level
	// of a beaten mission is open.
	[Fact]
	public void TheZonesUnlockAfterTheirLevelsAndEliteAfterCity20()
	{
		GameStart.ToMenu();
		Played("city0", "city1", "city2", "city3");
		Hud().OpenMap();
		MenuMapUI map = Shown<MenuMapUI>();
		ZoneSeekButton[] zones = map.zoneButtons;
		map.OnNormalDifficulty();
		Assert.Equal(new[] { true, false, false }, zones.Select(z => z.interactable));
		Assert.False(map.eliteModeButton.interactable);

		Played("city20");
		map.OnNormalDifficulty();
		Assert.Equal(new[] { true, true, false }, zones.Select(z => z.interactable));
		Assert.True(map.eliteModeButton.interactable);
		Played("forest01", "forest56");
		map.OnNormalDifficulty();
		Assert.True(zones[2].interactable);
		map.OnEliteDifficulty();
		Assert.Equal(AccountManager.LevelDifficulty.ELITE, AccountManager.Instance.Difficulty);
		Assert.Equal(AccountManager.LevelDifficulty.ELITE, LevelLoader.GetLevelDetailsByKey("city0Elite").difficulty);
		Assert.Equal((int)LevelMeta.AvailabilityCode.Available, Availability("city0Elite", -1));
	}

	// A level with difficulties opens the difficulty window rather than the preview; its first
	// difficulty waits for the level before it, the harder one for the level itself.
	[Fact]
	public void TheDifficultyWindowOpensForTheLevelThatOffersDifficulties()
	{
		GameStart.ToMenu();
		Played("city0", "city1", "city2");
		LevelMeta.LoadLevel(LevelLoader.GetLevelDetailsByKey("city3"));
		Assert.Equal("DifficultySelectWindow", Top());
		Assert.Equal("city3", UIStateManager.Instance.GetCurrentSceneVar("MissionPreviewLevelKey"));
		Assert.Equal((int)LevelMeta.AvailabilityCode.Available, Availability("city3", 0));
		Assert.Equal((int)LevelMeta.AvailabilityCode.PrereqNotMet, Availability("city3", 1));
	}

	// The daily challenge button, open once the challenge level's prerequisite is played, opens
	// the campaign-map events; the event's Go plays its level with the event active.
	[Fact]
	public void ADailyChallengePlaysFromItsGo()
	{
		GameStart.ToMenu();
		DailyChallengeButtonUI button = Object.FindObjectOfType<DailyChallengeButtonUI>();
		EngineHost.RunFrames(1);
		Assert.True(button.lockedIndicator.gameObject.activeSelf);
		Played("city0");
		EngineHost.RunFrames(1);
		Assert.False(button.lockedIndicator.gameObject.activeSelf);
		button.OnDailyChallengeClick();
		DailyEventsWindow events = Shown<DailyEventsWindow>();
		EngineHost.RunFrames(2);
		Assert.Equal("Daily Challenges", events.headerTitleText.text);
		Assert.Equal("Rooftop Rush", events.descPanelUI.eventTitle.text);
		Assert.True(events.descPanelUI.eventLaunchButton.gameObject.activeSelf && events.descPanelUI.eventLaunchButton.interactable);

		events.descPanelUI.OnGoClick();
		Shown<MissionPreviewPanelUI>().HandleGoClick();
		GameStart.Running();
		Assert.Equal("daily1", LevelLoader.Level.key);
		Assert.Equal("DailyRooftopRush", EventManager.activeMissionEvent.name);
	}

	// A bot killed in a mission rolls its loot table (BotDb's), which gives XP and gold; the
	// summary counts the XP up.
	[Fact]
	public void AMissionsLootGivesXP()
	{
		MissionTests.StartMission("city0");
		NPCController bot = Object.FindObjectOfType<NPCController>();
		bot.TakeDamage(null, StatWeapon.DamageTypes.NONE, bot.Health);
		int xp = LootManager.Instance.SavedLoot.Where(l => l.itemId == 1).Sum(l => l.count);
		Assert.True(xp > 0);
		Assert.Contains(LootManager.Instance.SavedLoot, l => l.itemId == 1001 && l.count > 0);

		MissionTests.EnterFinalCheckpoint();
		MissionSummary summary = Object.FindObjectOfType<MissionSummary>();
		GameStart.Until(() => summary.nextButton.interactable);
		Assert.Equal("+" + xp, summary.xpGainedText.text);
	}

	// The store's sale the server refuses: the box says so in the table's words.
	[Fact]
	public void ARefusedSaleShowsItsText()
	{
		GameStart.ToMenu();
		MessageBoxUI box = MenuUIManager.Instance.msgBox;
		Host.Placeholders.Fill(box, false); // its text, blank in the host's canvas
		box.Init();
		StoreManager.Instance.SellItem(InventoryManager.GetItemById(3002), 5);
		GameStart.Until(() => box.gameObject.activeSelf);
		Assert.Equal("Lost connection to server, the item was not sold.", box.msgText.text);
	}

	// A second voice pack, bought, is listed in the Settings beside the equipped default; choosing
	// it equips it to the global slot, which the server keeps, and the next start spawns it and
	// loads its sound pack from the pack's bundle, with no error.
	[Fact]
	public void ASecondVoicePackIsChosenInTheSettings()
	{
		GameStart.ToMenu();
		StoreManager.Instance.PurchaseItem(InventoryManager.GetItemById(400002));
		GameStart.Until(() => AccountManager.Instance.GetInventoryQuantityByItemId(400002) == 1);
		Hud().OpenSettingsWin();
		SettingsPageUI settings = Shown<SettingsPageUI>();
		StatItemListItem arcade = settings.voicePackList.ListItems.Cast<StatItemListItem>().Single(p => p.Item.itemId == 400002);
		Assert.False(arcade.IsSelected);
		arcade.Selected();
		int slot = (int)GlobalEquipSlot.ANNOUNCER_VOICE_PACK;
		try {
			Assert.Equal(400002, GlobalEquipManager.EquippedIds[slot]);
			settings.OnClose();
			Idle();

			LevelLoader.ReLaunch();
			GameStart.Until(() => AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED
				&& GlobalEquipManager.EquipSlots[slot] != null);
			Assert.Equal(400002, GlobalEquipManager.EquipSlots[slot].ItemID);
			SoundPackEquipable arcadeVoice = Assert.IsType<SoundPackEquipable>(GlobalEquipManager.EquipSlots[slot]);
			GameStart.Until(() => arcadeVoice.IsLoaded);
			Assert.True(arcadeVoice.SoundPackPrefab.IsActive);
			Assert.Contains(EngineHost.Log, l => l.EndsWith("/SoundPacks/ArcadeVoice.unity3d"));
			Assert.DoesNotContain(EngineHost.Log, l => l.Contains("LoadAssetFromBundles") || l.Contains("Lost async asset request"));
		} finally {
			// the equipped ids are static: the next test's new device starts with the default pack
			GlobalEquipManager.EquippedIds[slot] = 400001;
		}
	}

	// ---- helpers ----

	// The menu once the requests sent so far are answered.
	static void Idle()
	{
		GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
	}

	// The levels completed, through the request a completed mission sends.
	static void Played(params string[] levelKeys)
	{
		foreach (string key in levelKeys) {
			LevelDetails level = LevelLoader.GetLevelDetailsByKey(key);
			ClientRequests.Instance.UpdateMissionStatusSuccess("complete", LevelLoader.GetZoneDetailsFromLevel(level).name, key, string.Empty,
				new Level.ScoredLevelStatus(null) { score = 100 }, new List<LootManager.SavedLootRecord>());
			Idle();
		}
	}

	static int Availability(string levelKey, int arduousness)
	{
		return LevelMeta.CheckLevelAvailability(LevelLoader.GetLevelDetailsByKey(levelKey), out int score, out bool played, arduousness);
	}

	static MenuHUDButtonFuncs Hud()
	{
		return Object.FindObjectOfType<MenuHUDButtonFuncs>();
	}

	static string Top()
	{
		WindowStackEntry top = UIStateManager.Instance.PeekWindow("Menu");
		return top == null ? null : top.windowKey;
	}

	static T Shown<T>() where T : BaseWindow
	{
		T window = null;
		GameStart.Until(() => (window = Object.FindObjectOfType<T>()) != null, 5f);
		return window;
	}
}
