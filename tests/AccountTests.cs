using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The account jobs: boot and first launch, name, reset, promo code, language, bug report,
// analytics, push, social logins, Tapjoy, vendors, the Android build, app lifecycle; and the
// account rules they rest on.
public class AccountTests
{
	const AccountManager.AccountManagerState Loaded = AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED;

	static AccountManager Account { get { return AccountManager.Instance; } }

	// Settings → rename popup → confirmation window → UpdateUserName; the
	// server's reply (name, gems) lands in AccountManager, the cookie and the Settings page.
	[Fact]
	public void RenameFromSettingsAppliesTheServersReply()
	{
		ToMenu();
		SettingsPageUI settings = Settings();
		settings.HandleShowChangeName();
		Assert.True(settings.ChangeNamePopup.activeSelf);
		settings.newUserNameInput.text = "Pilot";
		settings.HandleChangeUsernameClick();
		ChangeNameConfirmationUI confirm = Shown<ChangeNameConfirmationUI>();
		Assert.Equal("Pilot", confirm.bodyText.text);
		Assert.True(confirm.noCostConfirmButton.gameObject.activeSelf); // free for a temporary user
		Account.PremiumMoney = 0;

		confirm.HandleConfirmClick();
		GameStart.Until(() => Account.AccountName == "Pilot");

		Assert.Equal("Pilot", FromBase64((string)StoredUser()["UserAccountName"]));
		Assert.Equal((int)StoredUser()["premiummoney"], Account.PremiumMoney);
		Assert.False(Account.TemporaryUser);
		Assert.Equal("Pilot", settings.currentUserNameText.text);
		Assert.False(settings.ChangeNamePopup.activeSelf);
		Assert.Contains("\"Pilot\"", File.ReadAllText(Account.GetSaveFileName()));
	}

	// A name holding ^ ' \ is refused on the device, with no request (Settings, and the
	// temporary user's name popup); the popup sends a good name and applies the reply. Renaming
	// is free only while the name is temporary: then Settings asks for more gems than are held.
	[Fact]
	public void BlacklistedNamesAreRefusedWithoutARequestAndThePopupRenames()
	{
		ToMenu();
		int before = GameStart.Server.Commands.Count;
		SettingsPageUI settings = Settings();
		settings.HandleShowChangeName();
		settings.newUserNameInput.text = "Ace'";
		settings.HandleChangeUsernameClick();
		Assert.Equal("Settings", UIStateManager.Instance.PeekWindow("Menu").windowKey);
		Assert.Equal(Text("bad_user_name"), BoxText());

		ChangeNamePopup popup = Menu<ChangeNamePopup>();
		popup.Show();
		popup.nameInput.text = "a^b";
		popup.ClickOK();
		Assert.Equal(Text("bad_user_name", "bad_user_name"), popup.errorText.text);
		EngineHost.RunFrames(10);
		Assert.DoesNotContain("UpdateUserName", GameStart.Server.Commands.Skip(before));

		popup.nameInput.text = "Ace";
		popup.ClickOK();
		GameStart.Until(() => Account.AccountName == "Ace");
		Assert.False(popup.IsShown);
		Assert.False(Account.TemporaryUser);

		MenuUIManager.Instance.msgBox.HandleOKClick();
		settings.HandleShowChangeName();
		Assert.True(Account.UpdateUserNameGemsCost > Account.PremiumMoney);
		Assert.Equal(Text("msg_account_rename_gems", "You need more gems to rename your account."), BoxText());
		Assert.False(settings.ChangeNamePopup.activeSelf);
	}

	// The server refuses at boot (here at once, as a reply folder without the command
	// does): the refusal is an error, not a timeout, and the menu waits with a retry box; Retry
	// loads the account once the server answers again.
	[Fact]
	public void BootWithoutTheServerOffersARetryThatLoadsOnceItIsBack()
	{
		BootRefused();
		Assert.Equal(Text("msg_not_connect_server"), BoxText());
		Assert.Contains(EngineHost.Log, line => line.Contains("GetServerUpdateCallback encountered an error"));
		Assert.DoesNotContain(EngineHost.Log, line => line.Contains("timed out"));
		Assert.True(MenuManager.Instance.waitingBox.gameObject.activeSelf);

		ClientRequests.serverUrlSetting = GameStart.Server.Url;
		MenuUIManager.Instance.msgBox.HandleOKClick();
		GameStart.Until(() => Account.State == Loaded && MenuManager.Instance.Player != null);
		Assert.False(MenuManager.Instance.waitingBox.gameObject.activeSelf);
	}

	// A new device gets the server's temporary user; the cookie keeps it, so the next
	// start names the account (ClientAccountID) and loads the same one.
	[Fact]
	public void FirstLaunchGetsATemporaryUserThatTheCookieBringsBack()
	{
		ToMenu();
		Assert.StartsWith("^^TEMPUSER^^", Account.AccountName);
		Assert.True(Account.TemporaryUser);
		Assert.False(ClientRequests.GetHeader().ContainsKey("ClientAccountID"));
		long id = Account.AccountID;

		Relaunch();
		Assert.Equal(id, Account.CookieAccountID);
		Assert.Equal(id.ToString(), ClientRequests.GetHeader()["ClientAccountID"]);
		Assert.Equal(id, Account.AccountID);
	}

	// The server knows no account for this device but offers old ones (AltAccounts): the
	// account manager waits for a new user and the name prompt opens; refusing the old account
	// asks for a new one, which closes the prompt and loads.
	[Fact]
	public void WithOnlyOldAccountsOfferedTheNamePromptOpensUntilANewAccountLoads()
	{
		NamePromptDialogUI prompt = OldAccountOffered();
		MenuUIManager.Instance.yesNoBox.HandleNoClick();
		GameStart.Until(() => Account.State == Loaded);
		Assert.True(Account.TemporaryUser);
		Assert.False(prompt.IsOpen);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// The name entered in the first run's prompt is stored at the server, and the
	// account the server made for it loads: the menu has that name and a fighter.
	[Fact]
	public void TheFirstRunNameEndsInTheMenuWithThatNameAndAFighter()
	{
		NamePromptDialogUI prompt = OldAccountOffered();
		prompt.nameInput.text = "Ace";
		prompt.ClickOK();
		GameStart.Until(Settled);
		Assert.Equal("Ace", Account.AccountName);
		Assert.False(Account.TemporaryUser);
		Assert.NotNull(MenuManager.Instance.Player.CurrentCharacter);
		Assert.False(prompt.IsOpen);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// Yes to an old account needs Google Play, which is not signed in: the sign-in
	// failure is shown, nothing is left waiting, and the name prompt stays open.
	[Fact]
	public void YesToAnOldAccountWithoutGooglePlayShowsTheSignInFailure()
	{
		NamePromptDialogUI prompt = OldAccountOffered();
		MenuUIManager.Instance.yesNoBox.HandleYesClick();
		Assert.Equal(Text("msg_google_login_failed"), BoxText());
		Assert.False(ClientRequests.Instance.IsWaitingOnResponses());
		Assert.True(prompt.IsOpen);
		Assert.Equal(0, EngineHost.ExceptionCount);
	}

	// Settings → reset → yes: the server's starting account comes back, ghosts are
	// deleted, "msg_account_reset", and OK relaunches the game.
	[Fact]
	public void AccountResetRestoresTheStartingAccountAndRelaunches()
	{
		ToMenu();
		int gems = Account.PremiumMoney;
		ClientRequests.Instance.BuyStamina(Hud().ReceiveBuyStaminaResults);
		GameStart.Until(() => Account.PremiumMoney < gems);
		string ghost = Path.Combine(EngineHost.PersistentDataPath, "city1.ghost");
		File.WriteAllText(ghost, "x");

		SettingsPageUI settings = Settings();
		settings.HandleResetAccountClick();
		MenuUIManager.Instance.yesNoBox.HandleYesClick();
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_account_reset"), BoxText());
		Assert.Equal(gems, Account.PremiumMoney);
		Assert.False(File.Exists(ghost));

		AccountManager before = Account;
		MenuUIManager.Instance.msgBox.HandleOKClick();
		Relaunched(before);
		Assert.Equal(gems, Account.PremiumMoney);
	}

	// Settings → redeem code: a code the server doesn't know is refused ("bad_promocode");
	// its own code adds its items, which the received items window shows.
	[Fact]
	public void PromoCodeAddsItsItemsAndAnUnknownOneIsRefused()
	{
		ToMenu();
		SettingsPageUI settings = Settings();
		settings.HandleShowRedeemCode();
		settings.newUserNameInput.text = "SPRING";
		settings.HandleChangeUsernameClick();
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("bad_promocode", "Sorry, that code is not valid."), BoxText());
		MenuUIManager.Instance.msgBox.HandleOKClick();

		int gems = Account.PremiumMoney;
		settings.HandleShowRedeemCode();
		settings.newUserNameInput.text = "WELCOME";
		settings.HandleChangeUsernameClick();
		GameStart.Until(() => UIStateManager.Instance.PeekWindow("Menu").windowKey == "ReceivedItem");
		Assert.Equal(JsonUtils.DictToJSON(Account.LastLootChestResults).ToString(), UIStateManager.Instance.GetCurrentUIState("Menu")["RIPItems"]);
		Assert.Equal(gems + Account.LastLootChestResults[1501], Account.PremiumMoney);
		Assert.Equal(Account.LastLootChestResults[3001], Account.GetInventoryQuantityByItemId(3001));
		Assert.False(settings.ChangeNamePopup.activeSelf);
	}

	// The culture follows the device language (unknown ones give en-US); a language with
	// no column in the data reads the English text.
	[Fact]
	public void LanguagesWithoutTextFallBackToEnglish()
	{
		GameStart.Fresh();
		LocalizationManager.Create();
		string english = Text("msg_not_connect_server");
		Assert.StartsWith("Could not connect", english);

		LocalizationManager.Instance.SetCultureFromLanguage(SystemLanguage.German);
		Assert.Equal("de-DE", LocalizationManager.Instance.CurrentCulture.Name);
		Assert.Equal(english, Text("msg_not_connect_server"));
		Assert.Equal("1.234", LocalizationManager.Instance.FormatNumber(1234));

		LocalizationManager.Instance.SetCultureFromLanguage((SystemLanguage)6); // Chinese, which has no culture of its own here
		Assert.Equal("en-US", LocalizationManager.Instance.CurrentCulture.Name);
	}

	// The machine's language set to French starts the game in French, where the data
	// has it: the boot's retry box and the waiting box speak French.
	[Fact]
	public void TheGameStartsInTheMachinesLanguage()
	{
		CultureInfo machine = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
		try {
			BootRefused();
			Assert.Equal("fr-FR", LocalizationManager.Instance.CurrentCulture.Name);
			Assert.Equal("En attente des données du compte", MenuManager.Instance.waitingBox.messageText.text);
			Assert.Equal("Connexion au serveur impossible. Vérifiez votre connexion et réessayez.", BoxText());
		}
		finally {
			CultureInfo.CurrentUICulture = machine;
		}
	}

	// Settings → report a bug: both fields are required; then the report goes out and
	// the form closes blank.
	[Fact]
	public void BugReportNeedsBothFieldsThenReachesTheServer()
	{
		ToMenu();
		SettingsPageUI settings = Settings();
		settings.HandleReportBugClick();
		BugReporterUI report = Shown<BugReporterUI>();
		report.details.text = "The map froze.";
		report.ClickOK();
		Assert.Equal(Text("msg_both_fields"), BoxText());
		Assert.Equal("BugReport", UIStateManager.Instance.PeekWindow("Menu").windowKey);

		report.subject.text = "Map";
		report.ClickOK();
		GameStart.Until(() => GameStart.Server.Commands.Contains("ReportBug"));
		Assert.Equal("Settings", UIStateManager.Instance.PeekWindow("Menu").windowKey);
		Assert.Equal(string.Empty, report.details.text);
	}

	// Once the account has an id, an analytic is recorded by DeltaDNA and queued; the
	// next request empties the queue into a SendAnalytics.
	[Fact]
	public void AnalyticsAreRecordedAndSentWithTheNextRequest()
	{
		ToMenu();
		Assert.True(DeltaDNA.DDNA.Instance.HasStarted);
		var queue = (System.Collections.Generic.LinkedList<JSONObject>)typeof(Analytics).GetField("queuedEntries", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Analytics.LogAnalytic("GemsSpent", "Amount", 30);
		DeltaDNA.GameEvent recorded = DeltaDNA.DDNA.Instance.RecordedEvents.Last();
		Assert.Equal("gemsSpent", recorded.Name);
		Assert.Equal(30, recorded.Parameters["amount"]);
		Assert.Equal("30", JsonUtils.GetFieldStringFromJSON(queue.Last.Value, "Amount"));

		int before = GameStart.Server.Commands.Count;
		ClientRequests.Instance.PlayerRequest(null);
		Assert.Empty(queue);
		GameStart.Until(() => GameStart.Server.Commands.Skip(before).Contains("GetPlayer") && GameStart.Server.Commands.Skip(before).Contains("SendAnalytics"));
	}

	// No local notification before the player accepts the push prompt; after Yes the
	// choice is kept in the cookie and a stamina reminder is scheduled when stamina is short.
	[Fact]
	public void AcceptingPushNotificationsSchedulesTheStaminaReminder()
	{
		ToMenu();
		Account.Stamina = 40;
		string[] before = LocalPushServer.scheduledNotifications.ToArray();
		LocalPushServer.UpdateAllPushServices();
		Assert.Equal(before, LocalPushServer.scheduledNotifications);

		MenuManager.Instance.AskForPushNotification();
		Assert.Equal(Text("msg_ask_pushNotification"), MenuUIManager.Instance.yesNoBox.msgText.text);
		MenuUIManager.Instance.yesNoBox.HandleYesClick();
		LocalPushServer.UpdateAllPushServices();
		Assert.Single(LocalPushServer.scheduledNotifications);
		JSONObject cookie = new JSONObject(File.ReadAllText(Account.GetSaveFileName()), false);
		Assert.Equal(0x100, JsonUtils.GetFieldIntFromJSON(cookie, "PushNotificationAskingState", 0) & 0x100);
		Assert.Equal(LocalPushServer.scheduledNotifications[0], JsonUtils.GetFieldStringFromJSON(cookie, "AndroidNotificationIds"));
	}

	// Facebook never logs in here: the login ends as cancelled and nothing is attached.
	[Fact]
	public void FacebookLoginThatIsCancelledAttachesNothing()
	{
		ToMenu();
		new GameObject("SocialFacebook").AddComponent<SocialFacebook>();
		EngineHost.RunFrames(1);
		int before = GameStart.Server.Commands.Count;
		Settings().HandleFacebookClick();
		GameStart.Until(() => GameStart.Server.Commands.Skip(before).Contains("UpdateGlobalEquipped"));
		Assert.DoesNotContain(GameStart.Server.Commands.Skip(before), c => c.Contains("Facebook"));
		Assert.Null(UIStateManager.Instance.PeekWindow("Menu"));
	}

	// Google Play never signs in: the sign-in fails at once, so the first ServerUpdate
	// goes out without waiting and without Google headers; "link saves" only tries to sign in
	// again, asking the server nothing.
	[Fact]
	public void GooglePlayNeverSignedInHoldsNothingBack()
	{
		ToMenu();
		Assert.True(SocialGooglePlay.Instance.anErrorHasOccured);
		Assert.Null(SocialGooglePlay.Instance.playerInfo);
		Assert.False(ClientRequests.GetHeaderExtended(true).ContainsKey("GooglePlay"));

		int before = GameStart.Server.Commands.Count;
		Settings().HandleGooglePlayClick();
		Shown<GooglePlaySubMenu>().HandleLinkClick();
		EngineHost.RunFrames(30);
		Assert.True(SocialGooglePlay.Instance.anErrorHasOccured);
		Assert.DoesNotContain("CheckForGoogleSaves", GameStart.Server.Commands.Skip(before));
		Assert.Equal("Settings", UIStateManager.Instance.PeekWindow("Menu").windowKey);
	}

	// After the offer wall the client polls ClientTapjoy, each wait a second longer
	// (1 + 2 + ... + 9 s), and stops after ten answers with no currency.
	[Fact]
	public void TapjoyPollingStopsAfterTenEmptyAnswers()
	{
		ToMenu();
		int gems = Account.PremiumMoney;
		int before = GameStart.Server.Commands.Count;
		float start = Time.time;
		ClientRequests.Instance.GetUpdatedCurrencyAfterTapjoy();
		GameStart.Until(() => GameStart.Server.Commands.Skip(before).Count(c => c == "ClientTapjoy") == 10, 60f);
		Assert.InRange(Time.time - start, 45f, 50f);
		EngineHost.RunUntil(() => false, 15f, 0.1f);
		Assert.Equal(10, GameStart.Server.Commands.Skip(before).Count(c => c == "ClientTapjoy"));
		Assert.Equal(gems, Account.PremiumMoney);
	}

	// The HUD's free gems → the confirmation → the offer wall's placement is shown
	// (the Tapjoy stand-in has no content) and the window closes.
	[Fact]
	public void FreeGemsShowsTheOfferWallsPlacement()
	{
		ToMenu();
		int before = Tapjoy.TapjoyService.RequestedPlacements.Count;
		UnityEngine.Object.FindObjectOfType<MenuHUDButtonFuncs>().OpenFreeGemsWindow();
		Shown<TapJoyConfirmation>().HandleConfirmClick();
		Assert.Equal(new[] { TapJoyManager.MAIN_MENU_PLACEMENT }, Tapjoy.TapjoyService.RequestedPlacements.Skip(before));
		Assert.Null(UIStateManager.Instance.PeekWindow("Menu"));
	}

	// The HUD's vendors → the window lists the vendors; choosing one records the visit,
	// asks the server for its stock and shows it; a stock line's button buys that slot and the
	// refresh button restocks, both at the server.
	[Fact]
	public void TheVendorWindowListsTheVendorsAndBuysFromOnesStock()
	{
		ToMenu();
		UnityEngine.Object.FindObjectOfType<MenuHUDButtonFuncs>().OpenVendorSelectWindow();
		VendorSelectWindow window = Shown<VendorSelectWindow>();
		Assert.Equal(new[] { "Scrapper", "Gunsmith" }, window.vendorsText.text.TrimEnd().Split('\n'));
		Assert.Equal(string.Empty, window.stockText.text);

		int before = GameStart.Server.Commands.Count;
		window.HandleVendorClick(1);
		// the stock the server answers, before a buy (a later reply would show the slot unbought)
		GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
		Assert.Equal(DateTime.Now.Date, Account.LastVisitToParticularVendor("vendor_gunsmith").Date);
		List<VendorManager.VendorItem> stock = VendorManager.GetVendorById("vendor_gunsmith").inventory;
		// the stock is random: a slot the new account's money covers (its price is the count times the item's)
		int index = stock.FindIndex(x => x.count * (x.useGameMoney ? InventoryManager.GetItemById(x.itemId).gamePrice.IntValue
			: InventoryManager.GetItemById(x.itemId).premiumPrice.IntValue) <= (x.useGameMoney ? Account.GameMoney : Account.PremiumMoney));
		VendorManager.VendorItem slot = stock[index];
		LootItem item = InventoryManager.GetItemById(slot.itemId).LootItem;
		Assert.Equal(Text(item.nameKey, item.name) + " x" + slot.count, window.stockText.text.Split('\n')[index]);
		int held = Account.GetInventoryQuantityByItemId(slot.itemId);
		window.HandleBuyClick(index);
		GameStart.Until(() => Account.GetInventoryQuantityByItemId(slot.itemId) == held + slot.count);
		Assert.Equal(string.Empty, window.stockText.text.Split('\n')[index]);
		window.HandleRefreshClick();
		GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
		Assert.Equal(new[] { "GetVendorInventory", "PurchaseItemFromVendor", "RefreshVendor" }, GameStart.Server.Commands.Skip(before).Where(c => c.Contains("Vendor")));
	}

	// The game is an Android build: Settings shows the Google Play button.
	[Fact]
	public void TheAndroidBuildShowsTheGooglePlayButton()
	{
		ToMenu();
		Assert.True(Settings().googlePlayButton.gameObject.activeSelf);
	}

	// On the Android build a city20 completion unlocks its achievement at Play Games;
	// the mission's start is logged once.
	[Fact]
	public void ACity20CompletionUnlocksItsAchievement()
	{
		ToMenu();
		int starts = DeltaDNA.DDNA.Instance.RecordedEvents.Count(e => e.Name == "missionStart");
		LevelDetails level = LevelLoader.GetLevelDetailsByKey("city20");
		LevelLoader.LoadLevel(LevelLoader.GetZoneDetailsFromLevel(level), level, CharacterManager.Instance.SelectedCharacter);
		GameStart.Running();
		Checkpoint checkpoint = UnityEngine.Object.FindObjectOfType<Checkpoint>();
		typeof(Checkpoint).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(checkpoint, new object[] { GameManager.Instance.Player.GetComponent<Collider>() });
		Assert.Equal(GameManager.GameState.MISSION_COMPLETE, GameManager.Instance.CurrentGameState);
		Assert.Contains("ACHIEVEMENT_ID_CITY_NORMAL", Prime31.PlayGameServices.UnlockedAchievements);
		Assert.Equal(starts + 1, DeltaDNA.DDNA.Instance.RecordedEvents.Count(e => e.Name == "missionStart"));
	}

	// A short absence keeps the game; more than 30 minutes away relaunches it on resume.
	[Fact]
	public void ResumingAfterMoreThanHalfAnHourRelaunches()
	{
		ToMenu();
		AccountManager before = Account;
		EngineHost.SendApplicationPause(true);
		EngineHost.SendApplicationPause(false);
		EngineHost.RunFrames(5);
		Assert.Same(before, Account);

		EngineHost.SendApplicationPause(true);
		typeof(AccountManager).GetField("pauseStartTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Account, DateTime.Now.AddMinutes(-31));
		EngineHost.SendApplicationPause(false);
		Relaunched(before);
		Assert.Equal(before.AccountID, Account.AccountID);
	}

	// The account the server sends is read into the game: money, stamina, inventory (unknown
	// items dropped, items not held before marked new), fighters and the selected one.
	[Fact]
	public void TheServersAccountIsReadIntoTheGame()
	{
		ToMenu();
		Account.FromJSON(new JSONObject("{\"gamemoney\":1234,\"premiummoney\":56,\"stamina\":7.5,\"inventory\":{\"3001\":4,\"99999\":2},\"selectedchar\":6,"
			+ "\"characters\":{\"0\":{\"xp\":0,\"unlockedtier\":0},\"6\":{\"xp\":120,\"selectedtier\":0,\"unlockedtier\":0,\"equipped\":[60001,60002,2001,0,0,2101],\"characterid\":6}}}", false));
		Assert.Equal(1234, Account.GameMoney);
		Assert.Equal(56, Account.GetInventoryQuantityByItemId(1501));
		Assert.Equal(7.5f, Account.Stamina, 2);
		Assert.Equal(4, Account.GetInventoryQuantityByItemId(3001));
		Assert.Equal(6, CharacterManager.Instance.SelectedCharacter.Meta.id);
		Assert.Equal(120, CharacterManager.Instance.SelectedCharacter.XP);

		Account.MarkNewItemSeen(3001);
		Account.FromJSON(new JSONObject("{\"inventory\":{\"3001\":4,\"3002\":1},\"selectedchar\":6}", false));
		Assert.True(Account.ItemIsNew(3002));
		Assert.False(Account.ItemIsNew(3001));
	}

	// SetAccountInfo takes an account only with both its id (number or numeric text) and its
	// Base64 name; a reply without either is refused and nothing becomes ready to load.
	[Fact]
	public void AnAccountNeedsBothIdAndName()
	{
		ToMenu();
		Assert.False(Account.SetAccountInfo(new JSONObject("{\"UserAccountName\":\"QW5u\"}", false)));
		Assert.False(Account.SetAccountInfo(new JSONObject("{\"UserAccountID\":42}", false)));
		Assert.Equal(Loaded, Account.State);

		Assert.True(Account.SetAccountInfo(new JSONObject("{\"UserAccountID\":\"42\",\"UserAccountName\":\"QW5u\"}", false)));
		Assert.Equal(42, Account.AccountID);
		Assert.Equal("Ann", Account.AccountName);
		Assert.Equal(AccountManager.AccountManagerState.ACCOUNTMGR_STATE_READY_TO_LOAD, Account.State);
	}

	// The cookie keeps what the device remembers between starts; without an account id it
	// counts as no cookie (a new user).
	[Fact]
	public void TheCookieKeepsTheDevicesSettings()
	{
		ToMenu();
		MusicManager.MusicVolume = 0.25f;
		Account.PushNotificationAskingState_Stamina = 2;
		Account.PushNotificationAskingState_Challenge = true;
		MenuCraftingUI.filterSortDescending = true;
		Account.SaveCookie();
		MusicManager.MusicVolume = 1f;
		Account.PushNotificationAskingState_Stamina = 0;
		Account.PushNotificationAskingState_Challenge = false;
		MenuCraftingUI.filterSortDescending = false;

		Assert.True(Account.LoadCookie());
		Assert.Equal(0.25f, MusicManager.MusicVolume);
		Assert.Equal(2, Account.PushNotificationAskingState_Stamina);
		Assert.True(Account.PushNotificationAskingState_Challenge);
		Assert.True(MenuCraftingUI.filterSortDescending);
		Assert.Equal(Account.AccountID, Account.CookieAccountID);
		Assert.Equal(Account.AccountName, Account.CookieAccountName);

		File.WriteAllText(Account.GetSaveFileName(), "{\"AccountName\":\"Ann\",\"DeviceID\":\"d\"}");
		Assert.False(Account.LoadCookie());
	}

	// The server stand-in checks and lowers the gems it keeps: energy is bought while the gems
	// last, then refused ("msg_failed_stamina"); a real-money purchase is never confirmed.
	[Fact]
	public void TheServerChargesGemsAndConfirmsNoRealMoneyPurchase()
	{
		ToMenu();
		int gems = Account.PremiumMoney;
		int cost = Account.StaminaBuyCost;
		for (int i = 0; i < gems / cost; i++) {
			ClientRequests.Instance.BuyStamina(Hud().ReceiveBuyStaminaResults);
			GameStart.Until(() => Account.PremiumMoney == gems - (i + 1) * cost);
		}
		ClientRequests.Instance.BuyStamina(Hud().ReceiveBuyStaminaResults);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_failed_stamina"), BoxText());
		Assert.Equal(gems % cost, (int)StoredUser()["premiummoney"]);

		MenuUIManager.Instance.msgBox.HandleOKClick();
		InAppPurchaseManager.Instance.OnBillingPurchaseSucceeded("gems_small", "t1", "receipt");
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_lost_con_failed_confirm_purchase"), BoxText());
		Assert.Equal(gems % cost, Account.PremiumMoney);
	}

	#region Helpers
	// A new device at the menu, settled.
	static void ToMenu()
	{
		GameStart.ToMenu();
		FillBoxes();
		GameStart.Until(Settled);
		EngineHost.RunFrames(1);
	}

	// The menu at rest: the account loaded, the menu's own ServerUpdate (LevelLoader.
	// OnMenuSceneLoaded) answered, no request out, and the player's jetpacks loaded from their
	// bundles (the window factory opens windows only then).
	static bool Settled()
	{
		PlayerController player = MenuManager.Instance != null ? MenuManager.Instance.Player : null;
		return Account != null && Account.State == Loaded && !LevelLoader.NeedsServerUpdate
			&& ClientRequests.Instance != null && !ClientRequests.Instance.IsWaitingOnResponses()
			&& player != null && player.JetPackBasic != null && player.JetPackSuper != null && player.JetPackSword != null;
	}

	// LevelLoader.ReLaunch, then frames until the new account manager has loaded.
	static void Relaunch()
	{
		AccountManager before = Account;
		LevelLoader.ReLaunch();
		Relaunched(before);
	}

	// Frames until a new account manager has loaded and the menu is at rest.
	static void Relaunched(AccountManager before)
	{
		GameStart.Until(() => Account != null && Account != before && Settled());
	}

	static MenuCurrencyIndicatorMgr Hud()
	{
		return UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>();
	}

	// A new device whose server refuses at once (a reply folder without the command), until the
	// menu's retry box is up.
	static void BootRefused()
	{
		GameStart.Fresh();
		ClientRequests.serverUrlSetting = new Uri(EngineHost.PersistentDataPath).AbsoluteUri;
		LevelLoader.ReLaunch();
		FillBoxes();
		GameStart.Until(() => BoxText() != null);
	}

	// A new device whose ServerUpdate finds no account but offers an old one (a reply folder):
	// the account waits for a new user with the name prompt and the yes/no box open; the server
	// stand-in answers what follows.
	static NamePromptDialogUI OldAccountOffered()
	{
		GameStart.Fresh();
		string replies = Path.Combine(EngineHost.PersistentDataPath, "replies");
		Directory.CreateDirectory(replies);
		File.WriteAllText(Path.Combine(replies, "ServerUpdate"), "{\"AltAccounts\":[{\"UserAccountID\":77,\"UserAccountName\":\"" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Old Ace")) + "\"}]}");
		ClientRequests.serverUrlSetting = new Uri(replies).AbsoluteUri;
		LevelLoader.ReLaunch();
		FillBoxes();
		NamePromptDialogUI prompt = Menu<NamePromptDialogUI>();
		GameStart.Until(() => Account.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_WAITING_FOR_NEW_USER && MenuUIManager.Instance.yesNoBox.gameObject.activeSelf);
		Assert.True(prompt.IsOpen);
		ClientRequests.serverUrlSetting = GameStart.Server.Url;
		return prompt;
	}

	// The message boxes of the Menu scene get their text labels, so their message can be read,
	// and start hidden, as MenuUIManager's Init of its menus leaves them.
	static void FillBoxes()
	{
		GameStart.Until(() => MenuUIManager.Instance != null);
		Host.Placeholders.Fill(MenuUIManager.Instance.msgBox, false);
		Host.Placeholders.Fill(MenuUIManager.Instance.yesNoBox, false);
		MenuUIManager.Instance.msgBox.Init();
		MenuUIManager.Instance.yesNoBox.Init();
	}

	static string BoxText()
	{
		MessageBoxUI box = MenuUIManager.Instance.msgBox;
		return box.gameObject.activeSelf ? box.msgText.text : null;
	}

	static string Text(string key, string fallback = "")
	{
		return LocalizationManager.Instance.GetLocalizedString(key, fallback);
	}

	// The Settings window, opened from the menu's HUD.
	static SettingsPageUI Settings()
	{
		UnityEngine.Object.FindObjectOfType<MenuHUDButtonFuncs>().OpenSettingsWin();
		return Shown<SettingsPageUI>();
	}

	// The window the Menu scene's factory has built.
	static T Shown<T>() where T : BaseWindow
	{
		T window = null;
		GameStart.Until(() => (window = UnityEngine.Object.FindObjectOfType<T>()) != null, 5f);
		return window;
	}

	// A menu of the Menu scene's canvas, initialised as MenuUIManager does.
	static T Menu<T>() where T : MenuUIBase
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T menu = go.AddComponent<T>();
		Host.Placeholders.Fill(menu, false);
		go.transform.SetParent(MenuUIManager.Instance.transform, false);
		go.SetActive(true);
		menu.Init();
		return menu;
	}

	// The account as the server stand-in keeps it (a ServerUpdate for this device).
	static JsonObject StoredUser()
	{
		using (HttpClient http = new HttpClient()) {
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GameStart.Server.Url + "/ServerUpdate");
			request.Headers.Add("DeviceID", Account.DeviceID);
			request.Headers.Add("ClientAccountID", Account.AccountID.ToString());
			string text = http.Send(request).Content.ReadAsStringAsync().Result;
			return (JsonObject)JsonNode.Parse(text)["User"];
		}
	}

	static string FromBase64(string text)
	{
		return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}
	#endregion
}
