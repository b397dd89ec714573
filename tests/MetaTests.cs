using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The meta jobs (loot chests, crafting, equipping, fighters, item store, gems, gold, stamina,
// vendors) from the menu, and the rules they rest on. Pets are in PetTests.
public class MetaTests
{
	static AccountManager Account { get { return AccountManager.Instance; } }

	// Issue 7: the recipe RecipeReader read at start is checked by Crafter.CanCraftRecipe against
	// the account's inventory, keyed by the items InventoryManager.GetItemById finds.
	[Fact]
	public void CanCraftRecipeChecksTheReadRecipeAgainstTheInventory()
	{
		ToMenu();
		RecipeRecord blaster = Crafter.GetRecipeByID("rcp_blaster"); // 200 gold, 3001 x3, 3002 x1
		Hold(3001, 3);
		Hold(3002, 1);
		Assert.True(Crafter.CanCraftRecipe(blaster, Account.Inventory, Account.GameMoney));

		Hold(3001, 2);
		Assert.False(Crafter.CanCraftRecipe(blaster, Account.Inventory, Account.GameMoney));
	}

	// Job 17: the loot chest window's panel opens a chest: OpenLootChest reaches the server, the
	// reply (account JSON) is applied and the received items window opens with what came in (the
	// stand-in rolls no loot). A chest refused inside the reply shows the refusal's text and
	// changes nothing; a failed request shows "msg_failed_open_chest".
	[Fact]
	public void OpeningALootChestShowsWhatCameInOrWhyNot()
	{
		ToMenu();
		ChestPanel();
		Hud().OpenLootChestWin();
		LootChestPanelBase panel = Shown<LootChestMenuUI>().lootChestPanels[0];
		int sent = Sent("OpenLootChest");
		EngineHost.RunFrames(1);
		panel.HandleOpenButtonClick();
		GameStart.Until(() => UIStateManager.Instance.PeekWindow("Menu").windowKey == "ReceivedItem");
		Assert.Equal(sent + 1, Sent("OpenLootChest"));
		Assert.Equal("{}", UIStateManager.Instance.GetCurrentUIState("Menu")["RIPItems"]);
		Assert.False(MenuManager.Instance.waitingBox.gameObject.activeSelf);

		int gold = Account.GameMoney;
		Replies("BuyLootChest", "{\"lootchesterrorcode\":\"chest_out_of_stock\",\"gamemoney\":5}");
		LootChest.BuyLootChest(LootChest.GetLootChestByName("chest_premium"));
		GameStart.Until(() => BoxText() != null);
		Assert.Equal("ERROR TEXT NOT FOUND", BoxText());
		Assert.Equal(gold, Account.GameMoney);

		MenuUIManager.Instance.msgBox.HandleOKClick();
		LootChest.OpenLootChest(LootChest.GetLootChestByName("chest_basic"));
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_failed_open_chest"), BoxText());
	}

	// Job 18: with the crafting window open, the recipe panel's Craft (Crafter.CraftRecipe) sends
	// CraftRecipe, and on the reply the received items window shows the recipe's products times
	// the count.
	[Fact]
	public void CraftingFromTheCraftingWindowShowsTheProducts()
	{
		ToMenu();
		Hud().OpenCraftingWin();
		Shown<MenuCraftingUI>();
		int sent = Sent("CraftRecipe");
		Crafter.CraftRecipe(Crafter.GetRecipeByID("rcp_blaster"), 2);
		GameStart.Until(() => UIStateManager.Instance.PeekWindow("Menu").windowKey == "ReceivedItem");
		Assert.Equal(sent + 1, Sent("CraftRecipe"));
		Assert.Equal("{\"2001\":2}", UIStateManager.Instance.GetCurrentUIState("Menu")["RIPItems"]);
	}

	// Job 19: an item equipped to the fighter reaches the server when the equip window closes;
	// closing Settings sends the global equipment.
	[Fact]
	public void ClosingTheEquipWindowSendsTheFightersNewEquipment()
	{
		ToMenu();
		Hold(2101, 1);
		Hud().OpenEquipWin();
		EquipPanelUI equip = Shown<EquipPanelUI>();
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		Assert.True(fighter.EquipItemToSlot(2101, (int)EquipSlot.ARMOR));
		equip.OnClose();
		Idle();
		JsonObject stored = (JsonObject)StoredUser()["characters"][fighter.Meta.id.ToString()];
		Assert.Equal(2101, (int)stored["equipped"][(int)EquipSlot.ARMOR]);

		int sent = Sent("UpdateGlobalEquipped");
		Hud().OpenSettingsWin();
		Shown<SettingsPageUI>().OnClose();
		Idle();
		Assert.Equal(sent + 1, Sent("UpdateGlobalEquipped"));
		Assert.Equal(400001, (int)StoredUser()["globalequipped"][0]);
	}

	// Job 20: in the fighters window, a tier the cards and gold pay for is unlocked and sent
	// (CharacterTierUnlocked; the server's account comes back with it); an XP booster is spent
	// through its popup (ConsumeItem) and the level-up window follows the reply.
	[Fact]
	public void AFightersTierIsUnlockedAndAnXPBoosterSpentThroughTheServer()
	{
		ToMenu();
		Hud().OpenCharactersWindow();
		MenuCryoPanelUI fighters = Shown<MenuCryoPanelUI>();
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		Hold(fighter.Meta.characterCardItemId, fighter.Meta.GetUnlockRequirement(1));
		Account.GameMoney = fighter.Meta.GetUnlockCost(1);
		fighters.OnSelectedTierChanged(1);
		Idle();
		Assert.Equal(1, CharacterManager.Instance.SelectedCharacter.UnlockedTier);
		Assert.Equal(1, (int)StoredUser()["characters"][fighter.Meta.id.ToString()]["unlockedtier"]);

		int sent = Sent("ConsumeItem");
		Hold(15001, 1);
		TextOf(Resources.Load<ConsumeXPWindow>("Windows/ConsumeXPWindow").consumeQTY);
		fighters.OnUseXPBoosterClick();
		Shown<ConsumeXPWindow>().OnClickConfirm();
		GameStart.Until(() => UIStateManager.Instance.PeekWindow("Menu").windowKey == "CharacterLevelUpInfo");
		Assert.Equal(sent + 1, Sent("ConsumeItem"));
	}

	// Job 22: the store buys an item (here with gems) and sells one back; the server's reply sets
	// the money and inventory, and the store tells its listeners of the purchase.
	[Fact]
	public void TheStoreBuysAndSellsThroughTheServersReply()
	{
		ToMenu();
		StatItemJaltaria blaster = InventoryManager.GetItemById(2001);
		List<StatItemJaltaria> bought = new List<StatItemJaltaria>();
		StoreManager.Instance.OnItemPurchased += bought.Add;
		int gems = Account.PremiumMoney;
		StoreManager.Instance.PurchaseItem(blaster, false);
		Idle();
		Assert.Equal(new[] { blaster }, bought);
		Assert.Equal(1, Account.GetInventoryQuantityByItemId(2001));
		Assert.True(Account.PremiumMoney < gems);
		Assert.Equal((int)StoredUser()["premiummoney"], Account.PremiumMoney);

		int gold = Account.GameMoney;
		StoreManager.Instance.SellItem(blaster, 1);
		Idle();
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(2001));
		Assert.True(Account.GameMoney > gold);
		Assert.Equal((int)StoredUser()["gamemoney"], Account.GameMoney);
	}

	// Job 23: the billing service knows no product (it answers unpaid), so the gem store's pack
	// shows "--" and neither its button nor a store button for it buys anything: no request, no
	// gems. (A purchase marked paid still isn't confirmed by the server: AccountTests.)
	[Fact]
	public void WithoutBillingTheGemStoreSellsNothing()
	{
		ToMenu();
		GemRow();
		UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>().ClickAddPremiumCurrency();
		GemStoreListItem pack = Shown<BuyGemsPanelUI>().gemPackageList.gemListItems[0];
		Assert.Equal("--", pack.gemQtyText.text);
		int purchases = Sent("PurchaseItem"), confirmations = Sent("ConfirmIAP"), gems = Account.PremiumMoney;

		pack.HandleBuyClick();
		PurchaseItemButton button = new GameObject("BuyGemPack").AddComponent<PurchaseItemButton>();
		button.itemId = 1520;
		button.OnTouch();
		Idle();
		Assert.Equal(purchases, Sent("PurchaseItem"));
		Assert.Equal(confirmations, Sent("ConfirmIAP"));
		Assert.Equal(gems, Account.PremiumMoney);
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(1520));
	}

	// Job 24: the HUD's coin button opens the gold popup; Yes buys gold with gems (BuyGameMoney)
	// and the reply's money is applied.
	[Fact]
	public void BuyingGoldWithGemsAppliesTheServersMoney()
	{
		ToMenu();
		TextOf(Resources.Load<GameMoneyPopupUI>("Windows/GameMoneyPopupUI").multiplierInput);
		int gold = Account.GameMoney, gems = Account.PremiumMoney, sent = Sent("BuyGameMoney");
		UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>().ClickAddGameCurrency();
		Shown<GameMoneyPopupUI>().HandleYesClick();
		Idle();
		Assert.Equal(sent + 1, Sent("BuyGameMoney"));
		Assert.True(Account.GameMoney > gold);
		Assert.True(Account.PremiumMoney < gems);
		Assert.Equal((int)StoredUser()["gamemoney"], Account.GameMoney);
	}

	// Job 25: the HUD's energy button opens the stamina popup; Yes buys stamina (BuyStamina): the
	// reply raises stamina and lowers gems.
	[Fact]
	public void BuyingStaminaFromTheHudAppliesTheServersReply()
	{
		ToMenu();
		Account.Stamina = 0;
		int gems = Account.PremiumMoney, sent = Sent("BuyStamina");
		UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>().ClickAddEnergy();
		Shown<StaminaPopupUI>().HandleYesClick();
		Idle();
		Assert.Equal(sent + 1, Sent("BuyStamina"));
		Assert.True(Account.Stamina > 0);
		Assert.True(Account.PremiumMoney < gems);
	}

	// Job 26: opening the vendors window from the HUD marks the vendors screen visited; an open
	// vendor (the account's "vendors") counts as new until it is visited. Its stock is bought
	// (PurchaseItemFromVendor), fetched (GetVendorInventory) and restocked (RefreshVendor) through
	// the server; the bought item and the money come from the reply.
	[Fact]
	public void AVendorIsVisitedAndItsStockBoughtThroughTheServer()
	{
		ToMenu();
		int visits = 0;
		Account.OnVendorsScreenVisited += () => visits++;
		Hud().OpenVendorSelectWindow();
		Assert.Equal(1, visits);

		Account.FromJSON(new JSONObject("{\"vendors\":{\"vendor_scrapper\":{\"openTime\":\"2020-01-01T00:00:00Z\","
			+ "\"inventory\":[{\"itemId\":3002,\"count\":1,\"price\":100,\"useGameMoney\":true}]}}}", false));
		Assert.True(VendorManager.Instance.NewVendorAvailable());
		Account.VisitedParticularVendor("vendor_scrapper");
		Assert.False(VendorManager.Instance.NewVendorAvailable());

		int bought = Sent("PurchaseItemFromVendor"), fetched = Sent("GetVendorInventory"), refreshed = Sent("RefreshVendor");
		VendorManager.Instance.PurchaseItemFromVendor("vendor_scrapper", 0);
		Idle();
		Assert.Equal(bought + 1, Sent("PurchaseItemFromVendor"));
		Assert.Equal(1, Account.GetInventoryQuantityByItemId(3002));
		Assert.Equal((int)StoredUser()["gamemoney"], Account.GameMoney);
		VendorManager.Instance.RequestVendorInventory("vendor_scrapper");
		VendorManager.Instance.RefreshVendor("vendor_scrapper");
		Idle();
		Assert.Equal(fetched + 1, Sent("GetVendorInventory"));
		Assert.Equal(refreshed + 1, Sent("RefreshVendor"));
	}

	// The crafting rules: CanCraftRecipe checks one level and the gold (cost times count);
	// CanCraftRecipeRecursive also counts what sub-recipes can make from the stock (the power
	// cell from 2 scrap), for the count asked, as GetMaxNumberCraftable does.
	[Fact]
	public void CraftingCountsGoldAndWhatSubRecipesCanMake()
	{
		ToMenu();
		RecipeRecord blaster = Crafter.GetRecipeByID("rcp_blaster"); // 200 gold, 3001 x3, 3002 x1
		Hold(3001, 3);
		Hold(3002, 1);
		Assert.True(Crafter.CanCraftRecipe(blaster, Account.Inventory, 200));
		Assert.False(Crafter.CanCraftRecipe(blaster, Account.Inventory, 199));
		Hold(3001, 6);
		Hold(3002, 2);
		Assert.False(Crafter.CanCraftRecipe(blaster, Account.Inventory, 399, 2));

		Hold(3002, 0);
		Hold(3001, 5);
		Assert.False(Crafter.CanCraftRecipe(blaster, Account.Inventory, int.MaxValue));
		Assert.True(Recursive(blaster, 1));
		Hold(3001, 4);
		Assert.False(Recursive(blaster, 1));
		Hold(3001, 10);
		Assert.Equal(2, Crafter.GetMaxNumberCraftable(blaster));
		Assert.True(Recursive(blaster, 2));
		Assert.False(Recursive(blaster, 3));
	}

	// Unknown item ids: GetItemById finds nothing, the account holds none, and a recipe naming
	// one is invalid, so it can't be crafted.
	[Fact]
	public void AnUnknownItemIsNeitherHeldNorCraftable()
	{
		ToMenu();
		Assert.Null(InventoryManager.GetItemById(99999));
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(99999));
		RecipeRecord unknown = new RecipeReader("id,name,cost,products,components\nrcp_x,X,0,2001:1,99999:1").Process()[0];
		Assert.False(unknown.Validate());
		Assert.False(Crafter.CanCraftRecipe(unknown, Account.Inventory, int.MaxValue));
	}

	// The store's refusals: on the device an item is offered only in a money it has a price in
	// and the account can pay, and sold only when held; a sale the server refuses (400: it holds
	// none) shows "msg_lost_con_failed_item_sale" and changes nothing.
	[Fact]
	public void TheStoreRefusesWhatCantBePaidAndTheServersRefusalChangesNothing()
	{
		ToMenu();
		StatItemJaltaria blaster = InventoryManager.GetItemById(2001); // 500 gold or 25 gems
		Account.GameMoney = 499;
		Assert.False(StoreManager.Instance.CanPurchaseItem(blaster));
		Account.GameMoney = 500;
		Assert.True(StoreManager.Instance.CanPurchaseItem(blaster));
		Account.PremiumMoney = 24;
		Assert.False(StoreManager.Instance.CanPurchaseItem(blaster, false));
		Assert.False(StoreManager.Instance.CanPurchaseItem(InventoryManager.GetItemById(3001), true)); // no price
		Assert.False(StoreManager.Instance.CanSellItem(blaster, 1));

		Hold(2001, 1);
		Assert.True(StoreManager.Instance.CanSellItem(blaster, 1));
		StoreManager.Instance.SellItem(blaster, 1);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_lost_con_failed_item_sale"), BoxText());
		Assert.Equal(1, Account.GetInventoryQuantityByItemId(2001));
		Assert.Equal(500, Account.GameMoney);
	}

	#region Helpers
	// CanCraftRecipeRecursive, its cache (kept by recipe name) cleared first.
	static bool Recursive(RecipeRecord recipe, int count)
	{
		Crafter.ClearCanCraftResursiveCache();
		return Crafter.CanCraftRecipeRecursive(recipe, Account.Inventory, count);
	}

	// A device the server has not seen (GameStart's device id is the machine's, the same for every
	// test), at the menu once the menu's own ServerUpdate has been answered too.
	static void ToMenu()
	{
		typeof(SystemInfo).GetField("s_DeviceUniqueIdentifier", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Guid.NewGuid().ToString("N"));
		GameStart.ToMenu();
		GameStart.Until(() => MenuUIManager.Instance != null);
		Host.Placeholders.Fill(MenuUIManager.Instance.msgBox, false);
		Host.Placeholders.Fill(MenuUIManager.Instance.yesNoBox, false);
		MenuUIManager.Instance.msgBox.Init();
		MenuUIManager.Instance.yesNoBox.Init();
		// The menu's ServerUpdate may still wait (up to 0.15 s) for the account id of the first.
		Idle();
		EngineHost.RunFrames(15);
		Idle();
	}

	// Frames until the account is loaded and no request is waiting.
	static void Idle()
	{
		GameStart.Until(() => !LevelLoader.NeedsServerUpdate && Account.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED
			&& !ClientRequests.Instance.IsWaitingOnResponses());
		EngineHost.RunFrames(1);
	}

	// Sets how many of the item the account holds on the device.
	static void Hold(int itemId, int count)
	{
		Account.Inventory[InventoryManager.GetItemById(itemId)] = count;
	}

	static int Sent(string command)
	{
		return GameStart.Server.Commands.Count(c => c == command);
	}

	static string BoxText()
	{
		MessageBoxUI box = MenuUIManager.Instance.msgBox;
		return box.gameObject.activeSelf ? box.msgText.text : null;
	}

	static string Text(string key)
	{
		return LocalizationManager.Instance.GetLocalizedString(key);
	}

	// The window the Menu scene's factory has built.
	static T Shown<T>() where T : BaseWindow
	{
		T window = null;
		GameStart.Until(() => (window = UnityEngine.Object.FindObjectOfType<T>()) != null, 5f);
		return window;
	}

	static MenuHUDButtonFuncs Hud()
	{
		return UnityEngine.Object.FindObjectOfType<MenuHUDButtonFuncs>();
	}

	// The account as the server stand-in keeps it.
	static JsonObject StoredUser()
	{
		using (HttpClient http = new HttpClient()) {
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, GameStart.Server.Url + "/ServerUpdate");
			request.Headers.Add("DeviceID", Account.DeviceID);
			request.Headers.Add("ClientAccountID", Account.AccountID.ToString());
			return (JsonObject)JsonNode.Parse(http.Send(request).Content.ReadAsStringAsync().Result)["User"];
		}
	}
	// An input field of a window's placeholder gets the text label a prefab's field has.
	static void TextOf(UnityEngine.UI.InputField field)
	{
		GameObject label = EngineHost.CreateAsset("Text");
		label.transform.SetParent(field.transform, false);
		field.textComponent = label.AddComponent<UnityEngine.UI.Text>();
	}

	// The gem store's prefab gets its one pack row and the store's gem pack, which the blank
	// placeholder lacks (they are set in the inspector).
	static void GemRow()
	{
		BuyGemsPanelUI prefab = Resources.Load<BuyGemsPanelUI>("Windows/BuyGemsPanelUI");
		GameObject go = EngineHost.CreateAsset("GemPack");
		go.transform.SetParent(prefab.gemPackageList.transform, false);
		prefab.gemPackageList.gemListItems = new[] { go.AddComponent<GemStoreListItem>() };
		Host.Placeholders.Fill(go, true);
		prefab.gemPackageItemIDs = new List<int> { 1520 };
	}

	// The loot chest window's prefab gets one chest panel, which the blank placeholder lacks.
	static LootChestPanelBase ChestPanel()
	{
		LootChestMenuUI prefab = Resources.Load<LootChestMenuUI>("Windows/LootChestMenuUI");
		if (prefab.lootChestPanels == null || prefab.lootChestPanels.Length == 0) {
			GameObject go = EngineHost.CreateAsset("LootChestPanel");
			go.transform.SetParent(prefab.transform, false);
			prefab.lootChestPanels = new[] { go.AddComponent<LootChestPanelBase>() };
			Host.Placeholders.Fill(go, true);
		}
		return prefab.lootChestPanels[0];
	}

	// From now on the client's requests read their replies from files (the command's name) of a
	// new folder; the one given is written.
	static void Replies(string command, string reply)
	{
		string folder = Path.Combine(EngineHost.PersistentDataPath, "replies");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, command), reply);
		ClientRequests.serverUrlSetting = new Uri(folder).AbsoluteUri;
	}
	#endregion
}
