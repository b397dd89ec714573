using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu's jobs, from the HUD's buttons and the windows they open.
public class MenuTests
{
	// On a new device's first start the menu's player stands at its start
	// point, and each of the five 3D menus opens its page, which takes swipes: a swipe on the
	// screen (SwipeManager, the player, MenuUIManager, MenuManager), from the moment the first menu
	// has settled, moves one menu at a time from the store to the map and back; a swipe the row's
	// end declines leaves the map's page open and swiping working.
	[Fact]
	public void ASwipeMovesAcrossTheFiveMenusAndBack()
	{
		GameStart.FirstStart();
		Vector3 start = MenuManager.Instance.Player.transform.position;
		string[] menus = Host.Scenes.MenuPrefabNames;
		At(menus[0]);
		for (int i = 1; i < menus.Length; i++) {
			Swipe(-200f);
			At(menus[i]);
		}
		Swipe(-200f);
		At(menus[menus.Length - 1]);
		for (int i = menus.Length - 2; i >= 0; i--) {
			Swipe(200f);
			At(menus[i]);
		}
		EngineHost.RunFrames(600);
		Assert.True(Vector3.Distance(start, MenuManager.Instance.Player.transform.position) < 0.01f);
	}

	// On a new device's first start, with no relaunch, the first 3D menu's page (the
	// store) is open once the account has loaded.
	[Fact]
	public void OnANewDevicesFirstStartTheFirstMenusPageOpens()
	{
		GameStart.FirstStart();
		Assert.NotEqual(0L, AccountManager.Instance.AccountID);
		Assert.True(Assert.IsType<MenuItemsUI>(Assert.Single(MenuUIBase.openMenuStack)).IsShown);
	}

	// The equip window spawns its widgets: a slot for each visible equip slot showing
	// what the fighter wears, the rows of the items that fit the selected slot; a row equips
	// its item (here the pet), and the preview shows the fighter with it.
	[Fact]
	public void TheEquipWindowEquipsFromItsRowsAndThePreviewShowsIt()
	{
		ToMenu();
		StatItemJaltaria pet = InventoryManager.GetItemById(20001);
		AccountManager.Instance.Inventory[pet] = 1;
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		Hud().OpenEquipWin();
		EquipPanelUI window = Window<EquipPanelUI>();
		EquipSlotsWidget slots = window.GetComponentInChildren<EquipSlotsWidget>();
		Assert.Equal(8, slots.equipSlots.Length);
		Assert.Equal(fighter.EquippedIds[(int)EquipSlot.WEAPON], slots.equipSlots.Single(x => x.slotType == EquipSlot.WEAPON).Item.itemId);

		EquipSlotUI petSlot = slots.equipSlots.Single(x => x.slotType == EquipSlot.PET);
		petSlot.OnSlotSelected();
		InventoryList rows = window.GetComponentInChildren<EquipCategoryInventoryWidget>().inventoryList;
		rows.ListItems.Cast<InventoryListItem>().Single(x => x.Item == pet).Selected();
		Assert.Equal(20001, fighter.EquippedIds[(int)EquipSlot.PET]);
		Assert.Equal(pet, petSlot.Item);
		CharacterJaltaria shown = null;
		SimplePlayerPreviewWidget.SimplePlayerPreviewWidgetEvent onShown = (c, speed) => shown = c;
		SimplePlayerPreviewWidget.OnAnimButton += onShown;
		window.GetComponentInChildren<SimplePlayerPreviewWidget>().OnAnimButtonClick();
		SimplePlayerPreviewWidget.OnAnimButton -= onShown;
		Assert.Equal(20001, shown.EquippedIds[(int)EquipSlot.PET]);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// The equip window's character details button shows the fighter's stats, their list
	// laid out on its first showing: its grid as tall as its rows.
	[Fact]
	public void TheCharacterDetailsListIsLaidOutOnItsFirstShowing()
	{
		ToMenu();
		Hud().OpenEquipWin();
		EquipPanelUI window = Window<EquipPanelUI>();
		window.CharacterDetailsButtonClicked();
		DetailedStatsList stats = window.charDetailsPanel.statsList;
		Assert.True(stats.gameObject.activeInHierarchy);
		GridLayoutGroup grid = stats.listGrid;
		Assert.NotEmpty(stats.ListItems);
		float rows = Mathf.Ceil(stats.ListItems.Count / (float)grid.constraintCount);
		Assert.Equal((grid.cellSize.y + grid.spacing.y) * rows, ((RectTransform)grid.transform).sizeDelta.y);
	}

	// The store page has a tab for each item type the store sells, which lists that type's
	// items; it buys an item its list offers (with gems, after Yes); the server's reply puts it in
	// the inventory.
	[Fact]
	public void TheStorePageBuys()
	{
		Relaunched();
		MenuItemsUI store = (MenuItemsUI)Assert.Single(MenuUIBase.openMenuStack);
		Func<LootItem.ItemType, int[]> tab = type => {
			store.storeCategories.Single(x => x.lootItemType == type).Selected();
			return store.storeList.ListItems.Cast<StoreListItem>().Select(x => x.Item.itemId).ToArray();
		};
		Assert.Equal(new[] { 3002 }, tab(LootItem.ItemType.COMPONENT));
		Assert.Equal(new[] { 2001, 20001 }, tab(LootItem.ItemType.EQUIPABLE));
		Assert.Equal(new[] { 15001 }, tab(LootItem.ItemType.CONSUMABLE_XP));
		int gems = AccountManager.Instance.PremiumMoney;
		store.storeList.ListItems.Cast<StoreListItem>().Single().Selected();
		MenuUIManager.Instance.yesNoBox.HandleYesClick();
		GameStart.Until(() => AccountManager.Instance.GetInventoryQuantityByItemId(15001) == 1);
		Assert.Equal(gems - InventoryManager.GetItemById(15001).premiumPrice.IntValue, AccountManager.Instance.PremiumMoney);
	}

	// The gem store lists the store data's gem packs; with the pack in the billing
	// service's catalogue, its row shows the price and its buy reaches billing, which answers
	// unpaid: nothing is sent to the server and no gems come.
	[Fact]
	public void AGemPacksBuyReachesBillingAndShowsItsFailure()
	{
		Billing.BillingService.Catalogue.Add(new Billing.BillingProduct { productId = "gems_small", price = "$0.99" });
		try {
			ToMenu();
			UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>().ClickAddPremiumCurrency();
			GemStoreListItem pack = Assert.Single(Window<BuyGemsPanelUI>().gemPackageList.gemListItems);
			Assert.Equal("$0.99", pack.gemCostTMProText.text);
			int from = GameStart.Server.Commands.Count, gems = AccountManager.Instance.PremiumMoney;
			pack.HandleBuyClick();
			Assert.Contains("Log: In-app purchase not completed: billing unavailable", EngineHost.Log);
			EngineHost.RunFrames(10);
			Assert.DoesNotContain("ConfirmIAP", Since(from));
			Assert.Equal(gems, AccountManager.Instance.PremiumMoney);
		} finally {
			Billing.BillingService.Catalogue.Clear();
		}
	}

	// The badges over the HUD's buttons and its counters show what the account
	// holds: an account reply bringing a blaster lights the new-equipment badge, which goes out
	// once the equip window's rows have shown it.
	[Fact]
	public void TheBadgesAndCountersShowWhatTheAccountHolds()
	{
		ToMenu();
		CallToActionButton[] badges = UnityEngine.Object.FindObjectsOfType<CallToActionButton>();
		Func<CallToActionButton.ActionType, bool> lit = type => badges.Single(b => b.actionType == type).callToActionImage.gameObject.activeSelf;
		Assert.Equal(AccountManager.Instance.IsLootChestAvailable, lit(CallToActionButton.ActionType.LOOT_CHEST));
		Assert.Equal(AccountManager.Instance.IsDailyRewardAvailable, lit(CallToActionButton.ActionType.DAILY_REWARD));
		Assert.True(lit(CallToActionButton.ActionType.MAIL)); // the new account's welcome mail
		Assert.False(lit(CallToActionButton.ActionType.EQUIPABLE));
		MenuCurrencyIndicatorMgr hud = UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>();
		Assert.Equal(AccountManager.Instance.GameMoney.ToString("N0"), hud.gameCurrencyText.text);
		Assert.Equal(AccountManager.Instance.PremiumMoney.ToString("N0"), hud.premiumCurrencyText.text);
		Assert.Equal(((int)AccountManager.Instance.Stamina).ToString("N0"), hud.energyText.text);

		AccountManager.Instance.FromJSON(new JSONObject("{\"inventory\": {\"3001\": 1}}"));
		AccountManager.Instance.FromJSON(new JSONObject("{\"inventory\": {\"3001\": 1, \"2001\": 1}}"));
		Assert.True(lit(CallToActionButton.ActionType.EQUIPABLE));
		Hud().OpenEquipWin();
		Window<EquipPanelUI>();
		Assert.False(lit(CallToActionButton.ActionType.EQUIPABLE));
	}

	// The leaderboard shows the rows the server sends; following a player there
	// makes the map show that friend's progress.
	[Fact]
	public void TheLeaderboardShowsTheServersRowsAndAFollowedPlayerShowsOnTheMap()
	{
		ToMenu();
		long other = OtherPlayerWithAScore();
		Hud().OpenLeaderboardFromHUD();
		Assert.Equal("LeaderboardsModeSelection", Top());
		LeaderboardsList boards = Window<LeaderboardModeSelectionWindow>().leaderboards;
		GameStart.Until(() => boards.ListItems.Count > 0);
		boards.ListItems.Cast<LeaderboardsListItem>().First(x => x.type == LeaderboardManager.LeaderboardType.CAMPAIGN).Selected();
		Assert.Equal("Leaderboard", Top());
		FriendsList rows = Window<LeaderboardWindow>().friendsList;
		GameStart.Until(() => rows.ListItems.Count > 0);
		FriendListUserEntryListItem row = rows.ListItems.Cast<FriendListUserEntryListItem>().First(x => x.userInfo.userAccountID == other);

		row.Selected();
		Assert.Equal("LeaderboardPlayerDetailsPopup", Top());
		int from = GameStart.Server.Commands.Count;
		Window<LeaderboardPlayerDetailsPopupWindow>().OnFollowClick();
		GameStart.Until(() => Since(from).Contains("AddFriendByUserID"));
		Hud().OpenMap();
		GameStart.Until(() => MenuMapUI.Instance.friendsProgress != null && MenuMapUI.Instance.friendsProgress.Count > 0);
		Assert.Contains(other, MenuMapUI.Instance.friendsProgress.Select(x => x.userAccountId));
	}

	// The campaign board's rewards popup lists each reward tier once, and still once after
	// an account reply, which refreshes the open windows, arrives while it is open.
	[Fact]
	public void TheRewardsPopupListsEachTierOnceAfterAnAccountReply()
	{
		ToMenu();
		Hud().OpenLeaderboardFromHUD();
		LeaderboardsList boards = Window<LeaderboardModeSelectionWindow>().leaderboards;
		GameStart.Until(() => boards.ListItems.Count > 0);
		boards.ListItems.Cast<LeaderboardsListItem>().First(x => x.type == LeaderboardManager.LeaderboardType.CAMPAIGN).Selected();
		Window<LeaderboardWindow>().OnClickRewardDetails();
		Assert.Equal("LeaderboardRewardsPopup", Top());
		LeaderboardRewardsList tiers = Window<LeaderboardRewardsPopup>().leaderboardRewardsList;
		int count = LeaderboardManager.GetLeaderboardRewardsList(LeaderboardManager.LeaderboardType.CAMPAIGN).Count;
		Assert.Equal(count, tiers.ListItems.Count);

		AccountManager.Instance.FromJSON(new JSONObject("{\"gamemoney\": " + AccountManager.Instance.GameMoney + "}"));
		Assert.Equal(count, tiers.ListItems.Count);
	}

	// The sound toggle mutes and unmutes, each saved in the cookie; closing the settings
	// sends the global equipment.
	[Fact]
	public void SettingsSaveTheSoundToggleInTheCookieAndSendTheEquipmentOnClose()
	{
		ToMenu();
		Hud().OpenSettingsWin();
		Assert.Equal("Settings", Top());
		SettingsPageUI settings = Window<SettingsPageUI>();

		settings.soundToggle.isOn = true;
		settings.OnSoundFxToggleValueChanged(true);
		Assert.Equal(0f, SoundManager.SoundVolume);
		Assert.Equal(0f, CookieVolume());
		settings.soundToggle.isOn = false;
		settings.OnSoundFxToggleValueChanged(false);
		Assert.Equal(1f, CookieVolume());

		int from = GameStart.Server.Commands.Count;
		settings.OnClose();
		Assert.Null(UIStateManager.Instance.PeekWindow("Menu"));
		GameStart.Until(() => Since(from).Contains("UpdateGlobalEquipped"));
	}

	// The settings leave the HUD shown; a fullscreen window opened from them (the bug
	// report) hides it, and closing that window shows it again beside the settings.
	[Fact]
	public void ClosingAFullscreenWindowOverTheSettingsShowsTheHudAgain()
	{
		ToMenu();
		Resources.Load<BugReporterUI>("Windows/BugReporterUI").isFullscreen = true;
		Hud().OpenSettingsWin();
		GameObject hud = SimpleMenuHUDController.Instance.gameObject;
		Assert.True(hud.activeSelf);
		Window<SettingsPageUI>().HandleReportBugClick();
		Assert.False(hud.activeSelf);
		Window<BugReporterUI>().ClickCancel();
		Assert.Equal("Settings", Top());
		Assert.True(hud.activeSelf);
	}

	// A cue played through the sound manager comes from the "SoundCues" pool, plays on a
	// pooled audio source, and goes back to the pool when it stops.
	[Fact]
	public void APooledCuePlaysAndReturnsToTheSoundCuesPool()
	{
		ToMenu();
		SoundManager sound = SoundManager.Instance;
		// The scene's audio source prefab, which the host leaves blank.
		sound.audioSourcePrefab = Resources.Load<AudioSource>("Sounds/AudioSource");
		SoundCue beep = EngineHost.CreateAsset("Beep").AddComponent<SoundCue>();
		beep.sfxList = new[] { new SoundCue.AudioParams { audioclip = Resources.Load<AudioClip>("Sounds/Beep") } };
		beep.isLooping = true;

		SoundCue cue = sound.PlayPooledCue(beep);
		EngineHost.RunFrames(2);
		Assert.True(cue.IsPlaying);
		Assert.Same(sound.transform, cue.transform.parent);
		cue.Stop();
		GameStart.Until(() => !cue.gameObject.activeSelf);
		Assert.Same(PrefabSpawnPool.GetSpawnPoolIfExists(SoundManager.SoundCuePoolName).transform, cue.transform.parent);
		Assert.Same(cue, sound.PlayPooledCue(beep));
	}

	// A tutorial is shown once, and the server keeps the tracking in the account.
	[Fact]
	public void ATutorialIsShownOnceAndTheServerKeepsTheTracking()
	{
		ToMenu();
		// The test device's account is shared with other tests, which may have seen it.
		TutorialManager.ClearTutorialShown(TutorialId.LootScreen);
		GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
		int from = GameStart.Server.Commands.Count;
		TutorialManager.ShowTutorialIfNeeded(TutorialId.LootScreen);
		TutorialManager.ShowTutorialIfNeeded(TutorialId.LootScreen);
		Assert.True(TutorialManager.HasTutorialShown(TutorialId.LootScreen));
		GameStart.Until(() => Since(from).Contains("UpdateTutorialStatus"));
		EngineHost.RunFrames(30);
		Assert.Single(Since(from), "UpdateTutorialStatus");

		JSONObject shown = StoredAccount().GetField("playerflags").GetField("shown");
		Assert.Contains(shown.list, x => (int)x.n == (int)TutorialId.LootScreen);
	}

	// A component of the recipe shows its sources; "where to find" lists the replayable
	// levels whose loot tube drops it as key loot (and the chests that hold it).
	[Fact]
	public void WhereToFindListsTheLevelsThatDropTheItem()
	{
		ToMenu();
		// the sample level table has no tube loot: city1's and city2's, as the table would give it
		foreach (string key in new[] { "city1", "city2" }) {
			LevelLoader.GetLevelDetailsByKey(key).lootTubeStats = LevelLoader.LoadStats(new JSONObject("{\"3001\": [40, true]}"));
		}
		MenuCraftingUI crafting = BlasterRecipe();
		crafting.recipeComponentsList.ListItems.Cast<StatItemListItem>().Single(x => x.Item.itemId == 3001).Selected();
		Assert.True(crafting.itemSourcesPanel.gameObject.activeSelf);
		crafting.itemSourcesPanel.OnWhereToFindClick();
		Assert.Equal("WhereToFind", Top());
		WhereToFindItemWidget sources = Window<WhereToFindPopupWindow>().GetComponentInChildren<WhereToFindItemWidget>();
		Assert.Equal(new[] { "city1", "city2" }.Select(x => LevelLoader.GetLevelDetailsByKey(x).displayName),
			sources.layoutParent.GetComponentsInChildren<CampaignSourceUI>().Select(x => x.missionName.text));
		Assert.Equal(2, sources.layoutParent.GetComponentsInChildren<LootChestSourceUI>().Length);
	}

	// The automated walk runs its menu steps, one per menu stop, up to pressing the map's
	// first level button. The host's menus have no UI panels that move, so the test reports each
	// stop the way the menus do.
	[Fact]
	public void AutorunWalksTheMenusUpToTheMapsLevelButton()
	{
		ToMenu();
		new GameObject("Autorun").AddComponent<Autorun>();
		for (int i = 0; i < 10 && !EngineHost.Log.Any(x => x.Contains("Autorun BUTTON_SELECT: CampaignLevelButton1")); i++) {
			MenuManager.Instance.NotifyStopped();
			EngineHost.RunFrames(70);
		}
		Assert.Equal(4, EngineHost.Log.Count(x => x.StartsWith("Log: ActivateMenu3")));
		Assert.Contains(EngineHost.Log, x => x.Contains("Autorun BUTTON_SELECT: CampaignLevelButton1"));
	}

	// A list's empty marker hides while the list has rows and shows again once they are gone.
	[Fact]
	public void AnEmptyListsMarkerShowsAgainOnceItsRowsAreGone()
	{
		ToMenu();
		RectTransform list = new GameObject("List").AddComponent<RectTransform>();
		NoneListToggle toggle = new GameObject("None").AddComponent<NoneListToggle>();
		toggle.listParent = list;
		GameObject label = new GameObject("NoneLabel");
		label.transform.SetParent(toggle.transform, false);
		GameObject row = new GameObject("Row");
		row.transform.SetParent(list, false);
		EngineHost.RunFrames(1);
		Assert.False(label.activeInHierarchy);
		UnityEngine.Object.Destroy(row);
		EngineHost.RunFrames(2);
		Assert.True(label.activeInHierarchy);
	}

	// The HUD's map button opens the map, which asks the server for the friends'
	// progress; its mission hacks list every level, and Go loads the selected one.
	[Fact]
	public void TheMapOpensFromTheHudAndItsMissionHacksLoadAnyLevel()
	{
		ToMenu();
		int from = GameStart.Server.Commands.Count;
		Hud().OpenMap();
		Assert.Equal("Map", Top());
		MenuMapUI map = MenuMapUI.Instance;
		GameStart.Until(() => map.friendsProgress != null);
		Assert.Contains("GetFriendInfo", Since(from));

		// The hidden panel shown (the placeholder list is not under the panel's root).
		map.missionHacksRoot.SetActive(true);
		map.missionHacksList.gameObject.SetActive(false);
		map.missionHacksList.gameObject.SetActive(true);
		Assert.Equal(LevelLoader.Zones.Sum(x => x.levels.Count), map.missionHacksList.ListItems.Count);
		map.missionHacksList.ListItems[1].Selected();
		Assert.Equal("city1", map.missionHacksList.selectedItem.LevelDetails.key);
		map.OnMissionHacksGoButton();
		GameStart.Until(() => EngineHost.ActiveScene == "Game");
	}

	// The menu with its window factory open for pushes (it waits for the player's jetpacks).
	static void ToMenu()
	{
		GameStart.ToMenu();
		PlayerController player = MenuManager.Instance.Player;
		GameStart.Until(() => player.JetPackBasic != null && player.JetPackSuper != null && player.JetPackSword != null);
		// The HUD's start-up tutorial pass (0.25 s in) and its replies land before the test acts.
		EngineHost.RunFrames(30);
	}

	// The app relaunched on this device: its cookie holds the account, so the first 3D menu
	// opens its page at once.
	internal static void Relaunched()
	{
		ToMenu();
		LevelLoader.ReLaunch();
		EngineHost.RunFrames(1);
		GameStart.Until(() => MenuManager.Instance != null && MenuManager.Instance.CurrentMenu != null && !MenuManager.Instance.CurrentMenu.Loading
			&& !ClientRequests.Instance.IsWaitingOnResponses());
	}

	// The 3D menu is current, once it has settled, with its own page open.
	internal static void At(string menu)
	{
		Menu current = MenuManager.Instance.CurrentMenu;
		Assert.StartsWith(menu, current.name);
		GameStart.Until(() => !current.Loading);
		Assert.Same(current.enableOnEnter[0], Assert.Single(MenuUIBase.openMenuStack).gameObject);
	}

	// One finger down, moved by dx pixels, lifted: a frame each.
	internal static void Swipe(float dx)
	{
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Ended }) {
			EngineHost.Touch(0, new Vector2(phase == TouchPhase.Began ? 400f : 400f + dx, 300f), phase);
			EngineHost.RunFrames(1);
		}
	}

	// The crafting window at the blaster's recipe.
	static MenuCraftingUI BlasterRecipe()
	{
		Hud().OpenCraftingWin();
		MenuCraftingUI crafting = Window<MenuCraftingUI>();
		StatItemListItem blueprint = null;
		GameStart.Until(() => (blueprint = crafting.recipeList.ListItems.OfType<StatItemListItem>().FirstOrDefault(x => x.Item.itemId == 4001)) != null);
		blueprint.Selected();
		crafting.OnProceedWithSelectedRecipeClick();
		return crafting;
	}

	static MenuHUDButtonFuncs Hud()
	{
		return UnityEngine.Object.FindObjectOfType<MenuHUDButtonFuncs>();
	}

	static string Top()
	{
		WindowStackEntry top = UIStateManager.Instance.PeekWindow("Menu");
		return top == null ? null : top.windowKey;
	}

	static T Window<T>() where T : BaseWindow
	{
		return UnityEngine.Object.FindObjectsOfType<T>().Single(x => x.IsTopWindow());
	}

	static string[] Since(int from)
	{
		return GameStart.Server.Commands.Skip(from).ToArray();
	}

	static float CookieVolume()
	{
		JSONObject cookie = new JSONObject(File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "JALTARIACookie.json")));
		return cookie.GetField("SoundVolume").f;
	}

	// The account the server stand-in stored for this device, through its own protocol.
	static JSONObject StoredAccount()
	{
		using (HttpClient http = new HttpClient()) {
			http.DefaultRequestHeaders.Add("DeviceID", AccountManager.Instance.DeviceID);
			http.DefaultRequestHeaders.Add("ClientAccountID", AccountManager.Instance.AccountID.ToString());
			return new JSONObject(http.GetStringAsync(GameStart.Server.Url + "/GetPlayer").Result);
		}
	}

	// Another device's account that has completed city0, through the stand-in's own protocol.
	static long OtherPlayerWithAScore()
	{
		using (HttpClient http = new HttpClient()) {
			http.DefaultRequestHeaders.Add("DeviceID", "menu-tests-" + Guid.NewGuid().ToString("N"));
			JSONObject login = new JSONObject(http.GetStringAsync(GameStart.Server.Url + "/ServerUpdate").Result);
			string body = "{\"mission\":{\"MissionStatus\":\"complete\",\"LevelKey\":\"city0\"},\"levels\":{\"city0\":{\"scoreStats\":{\"Score\":1234}}}}";
			http.PostAsync(GameStart.Server.Url + "/UpdateMissionStatus", new StringContent(body)).Result.EnsureSuccessStatusCode();
			return (long)login.GetField("User").GetField("UserAccountID").n;
		}
	}
}
