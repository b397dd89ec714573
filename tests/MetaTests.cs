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
// vendors, quests, sign-in rewards, mail) from the menu, each read back in the account the
// server's reply leaves on the device; and the rules they rest on. Pets are in PetTests.
public class MetaTests
{
	static AccountManager Account { get { return AccountManager.Instance; } }

	// The recipe RecipeReader read at start is checked by Crafter.CanCraftRecipe against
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

	// The loot chest window shows a panel for each chest on sale, with its price; a panel
	// opens a chest from its stock: the server rolls the chest's table, the received items window shows what came in, the account holds it and the
	// chest has one fewer in stock. Bought chests cost their price; once the coins run short the
	// server's refusal shows its text and changes nothing.
	[Fact]
	public void OpeningALootChestAddsItsLootAndBuyingOneCostsItsPrice()
	{
		ToMenu();
		Hud().OpenLootChestWin();
		LootChestPanelBase[] panels = Shown<LootChestMenuUI>().lootChestPanels;
		EngineHost.RunFrames(1);
		Assert.Equal(new[] { "500", "0" }, panels.Select(x => x.gameCurrencyCostTxt.text));
		Assert.Equal(new[] { "0", "50" }, panels.Select(x => x.premiumCurrencyCostTxt.text));
		panels[0].HandleOpenButtonClick();
		GameStart.Until(() => Top() == "ReceivedItem");
		Assert.NotEmpty(Account.LastLootChestResults);
		Assert.Equal(JsonUtils.DictToJSON(Account.LastLootChestResults).ToString(), Received());
		LootItem.ItemType[] balances = { LootItem.ItemType.MONEY, LootItem.ItemType.PREMIUM, LootItem.ItemType.XP, LootItem.ItemType.STAMINA };
		foreach (KeyValuePair<int, int> item in Account.LastLootChestResults.Where(x => !balances.Contains(LootItem.GetItemById(x.Key).type))) {
			Assert.Equal(item.Value, Account.GetInventoryQuantityByItemId(item.Key)); // a new account holds none of them
		}
		LootChestRecord chest = LootChest.GetLootChestByName("chest_basic");
		Assert.Equal(chest.restockCount - 1, Account.LootChests[chest.name].inStockCount);

		int gold = Account.GameMoney;
		for (int i = 0; i < gold / chest.cost; i++) {
			LootChest.BuyLootChest(chest);
			Idle();
		}
		Assert.Equal(gold % chest.cost, Account.GameMoney);
		LootChest.BuyLootChest(chest);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("loot_error_notenoughgold", "ERROR TEXT NOT FOUND"), BoxText());
		Assert.Equal(gold % chest.cost, Account.GameMoney);
	}

	// In the crafting window's component tab, a blueprint's recipe takes a count typed in its field (at
	// most what the stock makes) with its cost; Craft spends the components and coins times the
	// count at the server and adds the products, which the received items window shows. The
	// starting equipment is held, so crafting takes none of it. Components the device alone
	// believes it holds are refused ("msg_crafting_failed").
	[Fact]
	public void CraftingSpendsTheComponentsAndCoinsAndAddsTheProducts()
	{
		ToMenu();
		Welcome();
		Hud().OpenCraftingWin();
		MenuCraftingUI crafting = Shown<MenuCraftingUI>();
		RecipeRecord cell = Crafter.GetRecipeByID("rcp_power_cell"); // 50 coins, 3001 x2 → 3002
		HashSet<StatItemJaltaria> unequipped;
		HashSet<CharacterJaltaria> from;
		Assert.False(Crafter.CraftingWillConsumeEquippedItem(cell, 2, out unequipped, out from));
		int gold = Account.GameMoney, scrap = Account.GetInventoryQuantityByItemId(3001), makes = scrap / 2;
		crafting.SetTabComponent();
		StatItemListItem blueprint = null;
		GameStart.Until(() => (blueprint = crafting.recipeList.ListItems.OfType<StatItemListItem>().FirstOrDefault(x => x.Item.itemId == 4002)) != null);
		blueprint.Selected();
		crafting.OnProceedWithSelectedRecipeClick();
		RecipeComponentsPanelUI recipe = crafting.recipeComponentsPanel;
		recipe.craftCountInput.text = (makes + 5).ToString();
		recipe.OnInputValChanged();
		Assert.Equal(makes.ToString(), recipe.craftCountInput.textComponent.text);
		Assert.Equal((makes * cell.cost).ToString(), recipe.craftCostText.text);
		recipe.HandleCraftClick();
		GameStart.Until(() => Top() == "ReceivedItem");
		Assert.Equal("{\"3002\":" + makes + "}", Received());
		Assert.Equal(scrap - 2 * makes, Account.GetInventoryQuantityByItemId(3001));
		Assert.Equal(makes, Account.GetInventoryQuantityByItemId(3002));
		Assert.Equal(gold - makes * cell.cost, Account.GameMoney);

		UIStateManager.Instance.PopWindow("Menu");
		Hold(3001, 2);
		recipe.Refresh();
		recipe.HandleCraftClick();
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_crafting_failed", string.Empty), BoxText());
		Assert.Equal(makes, Account.GetInventoryQuantityByItemId(3002));
	}

	// An item equipped to the fighter reaches the server when the equip window closes;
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

	// An item's bufs are on its wearer's stats while it is equipped: unequipping takes them off,
	// equipping it again puts them back, once.
	[Fact]
	public void UnequippingAnItemTakesItsBufsOffAndEquippingItAgainPutsThemBackOnce()
	{
		ToMenu();
		GameObject fighter = new GameObject("Fighter");
		StatCharacterJaltaria stats = fighter.AddComponent<StatCharacterJaltaria>();
		GameObject item = new GameObject("Plating");
		item.transform.SetParent(fighter.transform, false);
		Equipable plating = item.AddComponent<Equipable>();
		BufGroupUtils.ApplyBufGroupsJSONArray(new JSONObject("[{\"className\":\"BufGroup\",\"name\":\"Plating\",\"bufs\":[{\"className\":\"BufInt\",\"stat\":\"protectionPhysical\",\"op\":\"ADD_MANAGED\",\"value\":5}]}]", false), item.transform);
		int bare = stats.protectionPhysical.IntValue;

		plating.Equipped((int)EquipSlot.ARMOR);
		Assert.Equal(bare + 5, stats.protectionPhysical.IntValue);
		plating.Unequipped();
		Assert.Equal(bare, stats.protectionPhysical.IntValue);
		plating.Equipped((int)EquipSlot.ARMOR);
		EngineHost.RunFrames(1);
		Assert.Equal(bare + 5, stats.protectionPhysical.IntValue);
	}

	// In the fighters window a tier is unlocked at the server, which charges its cards and
	// coins; one the server finds unpaid shows "msg_lost_con_failed_tier". An XP booster spent
	// through its popup (ConsumeItem; a count typed in its field is at most what is held) gives
	// the fighter its XP and levels, and the level-up window follows the reply.
	[Fact]
	public void AFightersTierCostsItsCardsAndCoinsAndAnXPBoosterGivesItsXP()
	{
		ToMenu();
		Welcome();
		ClientRequests.Instance.BuyGameMoney(Apply, 1);
		Idle();
		Hud().OpenCharactersWindow();
		MenuCryoPanelUI fighters = Shown<MenuCryoPanelUI>();
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		int cards = Account.GetInventoryQuantityByItemId(fighter.Meta.characterCardItemId), gold = Account.GameMoney;
		fighters.OnSelectedTierChanged(1);
		Idle();
		Assert.Equal(1, CharacterManager.Instance.SelectedCharacter.UnlockedTier);
		Assert.Equal(cards - fighter.Meta.GetUnlockRequirement(1), Account.GetInventoryQuantityByItemId(fighter.Meta.characterCardItemId));
		Assert.Equal(gold - fighter.Meta.GetUnlockCost(1), Account.GameMoney);

		Hold(fighter.Meta.characterCardItemId, fighter.Meta.GetUnlockRequirement(2)); // the device alone believes it can pay
		Account.GameMoney = fighter.Meta.GetUnlockCost(2);
		fighters.OnSelectedTierChanged(2);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_lost_con_failed_tier"), BoxText());
		MenuUIManager.Instance.msgBox.HandleOKClick();

		int xp = fighter.XP, level = fighter.Level, boosters = Account.GetInventoryQuantityByItemId(15001);
		int each = Crafter.GetRecipeByID("rcp_xp_booster").products[1];
		fighters.OnUseXPBoosterClick();
		ConsumeXPWindow popup = Shown<ConsumeXPWindow>();
		popup.consumeQTY.text = (boosters + 3).ToString();
		popup.OnInputValChanged();
		Assert.Equal(boosters.ToString(), popup.consumeQTY.textComponent.text);
		Assert.Equal("+" + boosters * each + " XP", popup.xpAdded.text);
		popup.OnClickConfirm();
		GameStart.Until(() => Top() == "CharacterLevelUpInfo");
		fighter = CharacterManager.Instance.SelectedCharacter;
		Assert.Equal(xp + boosters * each, fighter.XP);
		Assert.True(fighter.Level > level);
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(15001));
		Assert.Equal(1, fighter.UnlockedTier);
	}

	// The store buys an item at its price in the money chosen (the Blaster in gems) and
	// sells one back for its sellPrice; the server's reply sets the money and inventory, and the
	// store tells its listeners of the purchase. An item without a price in that money is refused
	// ("msg_lost_con_failed_item_purchase").
	[Fact]
	public void TheStoreBuysAndSellsAtTheItemsPrices()
	{
		ToMenu();
		StatItemJaltaria blaster = InventoryManager.GetItemById(2001);
		List<StatItemJaltaria> bought = new List<StatItemJaltaria>();
		StoreManager.Instance.OnItemPurchased += bought.Add;
		int gems = Account.PremiumMoney, gold = Account.GameMoney;
		StoreManager.Instance.PurchaseItem(blaster, false);
		Idle();
		Assert.Equal(new[] { blaster }, bought);
		Assert.Equal(1, Account.GetInventoryQuantityByItemId(2001));
		Assert.Equal(gems - blaster.premiumPrice.IntValue, Account.PremiumMoney);

		StoreManager.Instance.SellItem(blaster, 1);
		Idle();
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(2001));
		Assert.Equal(gold + blaster.sellPrice.IntValue, Account.GameMoney);

		StoreManager.Instance.PurchaseItem(InventoryManager.GetItemById(3001), false);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_lost_con_failed_item_purchase"), BoxText());
		Assert.Equal(gems - blaster.premiumPrice.IntValue, Account.PremiumMoney);
		Assert.Equal(0, Account.GetInventoryQuantityByItemId(3001));
	}

	// The billing service knows no product (it answers unpaid), so the gem store's pack
	// shows "--" and neither its button nor a store button for it buys anything: no request, no
	// gems. (A purchase marked paid still isn't confirmed by the server: AccountTests.)
	[Fact]
	public void WithoutBillingTheGemStoreSellsNothing()
	{
		ToMenu();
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

	// The HUD's coin button opens the gold popup; Yes buys gold with gems (BuyGameMoney)
	// and the reply's money is applied.
	[Fact]
	public void BuyingGoldWithGemsAppliesTheServersMoney()
	{
		ToMenu();
		int gold = Account.GameMoney, gems = Account.PremiumMoney, sent = Sent("BuyGameMoney");
		UnityEngine.Object.FindObjectOfType<MenuCurrencyIndicatorMgr>().ClickAddGameCurrency();
		Shown<GameMoneyPopupUI>().HandleYesClick();
		Idle();
		Assert.Equal(sent + 1, Sent("BuyGameMoney"));
		Assert.True(Account.GameMoney > gold);
		Assert.True(Account.PremiumMoney < gems);
		Assert.Equal((int)StoredUser()["gamemoney"], Account.GameMoney);
	}

	// The HUD's energy button opens the stamina popup; Yes buys stamina (BuyStamina): the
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

	// A new account's vendors (its "vendors", made by the server) are open and new until
	// visited; opening the vendors window marks the screen visited. A stock slot is bought
	// (PurchaseItemFromVendor): its count of the item for its price, and the slot is sold out, so
	// buying it again is refused ("msg_lost_con_failed_item_purchase"); RefreshVendor restocks.
	[Fact]
	public void AVendorsStockSlotIsBoughtOnceAndRestocked()
	{
		ToMenu();
		int visits = 0;
		Account.OnVendorsScreenVisited += () => visits++;
		Assert.True(VendorManager.Instance.NewVendorAvailable());
		Hud().OpenVendorSelectWindow();
		Assert.Equal(1, visits);
		foreach (VendorManager.VendorInstance vendor in VendorManager.GetVendorsAsList()) {
			Account.VisitedParticularVendor(vendor.vendorID);
		}
		Assert.False(VendorManager.Instance.NewVendorAvailable());

		List<VendorManager.VendorItem> stock = VendorManager.GetVendorById("vendor_scrapper").inventory;
		int slot = stock.FindIndex(x => Price(x) <= (x.useGameMoney ? Account.GameMoney : Account.PremiumMoney));
		VendorManager.VendorItem item = stock[slot];
		int money = item.useGameMoney ? Account.GameMoney : Account.PremiumMoney, held = Account.GetInventoryQuantityByItemId(item.itemId);
		VendorManager.Instance.PurchaseItemFromVendor("vendor_scrapper", slot);
		Idle();
		Assert.Equal(held + item.count, Account.GetInventoryQuantityByItemId(item.itemId));
		Assert.Equal(money - Price(item), item.useGameMoney ? Account.GameMoney : Account.PremiumMoney);
		Assert.True(VendorManager.GetVendorById("vendor_scrapper").inventory[slot].purchased);

		VendorManager.Instance.PurchaseItemFromVendor("vendor_scrapper", slot);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("msg_lost_con_failed_item_purchase"), BoxText());
		int fetched = Sent("GetVendorInventory");
		VendorManager.Instance.RefreshVendor("vendor_scrapper");
		VendorManager.Instance.RequestVendorInventory("vendor_scrapper");
		Idle();
		Assert.Equal(fetched + 1, Sent("GetVendorInventory"));
		Assert.DoesNotContain(VendorManager.GetVendorById("vendor_scrapper").inventory, x => x.purchased);
	}

	// A daily quest claimed from the quests window: the server adds its rewards and sets
	// its bit of the daily quest mask, so it leaves the list, and the received items window shows
	// the rewards. An achievement claimed adds its rewards and is kept as claimed.
	[Fact]
	public void ClaimingAQuestOrAnAchievementAddsItsRewardsOnce()
	{
		ToMenu();
		Hud().OpenQuestWin();
		DailyQuests.BaseQuest quest = DailyQuests.GetCurrentActiveQuests().First(q => q.HowManyRewardsOfType(DailyQuests.MoneyItemID) > 0);
		int gold = Account.GameMoney;
		quest.ClaimQuest();
		GameStart.Until(() => !DailyQuests.IsWaitingOnServerClaim);
		Idle();
		Assert.Equal(gold + quest.HowManyRewardsOfType(DailyQuests.MoneyItemID), Account.GameMoney);
		Assert.DoesNotContain(quest, DailyQuests.GetCurrentActiveQuests());
		Assert.Equal("{\"1001\":" + quest.HowManyRewardsOfType(DailyQuests.MoneyItemID) + "}", Received());

		DailyQuests.BaseQuest achievement = DailyQuests.GetCurrentActiveAchievements().First(a => a.HowManyRewardsOfType(DailyQuests.PremiumItemID) > 0);
		int gems = Account.PremiumMoney, claimed = Account.Achievements.Count;
		achievement.ClaimQuest();
		GameStart.Until(() => !DailyQuests.IsWaitingOnServerClaim);
		Idle();
		Assert.Equal(gems + achievement.HowManyRewardsOfType(DailyQuests.PremiumItemID), Account.PremiumMoney);
		Assert.Equal(claimed + 1, Account.Achievements.Count);
		Assert.DoesNotContain(achievement, DailyQuests.GetCurrentActiveAchievements());
	}

	// The sign-in calendar claims the day it offers (this month's first sign-in is day
	// 1): the server adds the day's reward and counts the sign-in. Another day is refused
	// ("loot_error_wrongday"), and so is a second claim the same day ("loot_error_alreadyclaimed").
	[Fact]
	public void TheSignInCalendarGivesTheOfferedDaysRewardOnceADay()
	{
		ToMenu();
		Hud().OpenDailyRewardsWin();
		DailyRewardList list = Shown<DailyRewardsMenuUI>().dailyRewardList;
		GameStart.Until(() => list.ListItems.Count > 1);
		list.ListItems[1].Selected();
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("loot_error_wrongday", "ERROR TEXT NOT FOUND"), BoxText());
		MenuUIManager.Instance.msgBox.HandleOKClick();

		DailyRewardRecord day1 = ((DailyRewardListItem)list.ListItems[0]).Item;
		int held = Account.GetInventoryQuantityByItemId(day1.itemID);
		list.ListItems[0].Selected();
		GameStart.Until(() => Top() == "ReceivedItem");
		Assert.Equal(held + day1.quantity, Account.GetInventoryQuantityByItemId(day1.itemID));
		Assert.Equal(1, Account.DailyRewardIndex);
		Assert.False(Account.IsDailyRewardAvailable);

		DailyRewardManager.ClaimDailyReward(((DailyRewardListItem)list.ListItems[1]).Item);
		GameStart.Until(() => BoxText() != null);
		Assert.Equal(Text("loot_error_alreadyclaimed", "ERROR TEXT NOT FOUND"), BoxText());
		Assert.Equal(held + day1.quantity, Account.GetInventoryQuantityByItemId(day1.itemID));
	}

	// A new account holds the stand-in's welcome mail; the message with an attachment
	// opens from the mail window and is claimed: the server adds its items and keeps it claimed.
	[Fact]
	public void TheWelcomeMailsAttachmentIsClaimedIntoTheAccount()
	{
		ToMenu();
		Hud().OpenMailWin();
		MailMessageList list = Shown<MailPanelUI>().mailMessageList;
		GameStart.Until(() => list.ListItems.Count > 1);
		MailMessageListItem gift = list.ListItems.Cast<MailMessageListItem>().First(x => x.mailMessage.attachments.Count > 0);
		List<KeyValuePair<int, int>> items = gift.mailMessage.attachments;
		int[] held = items.Select(x => Account.GetInventoryQuantityByItemId(x.Key)).ToArray();
		gift.OnButtonOpen();
		MailDisplayPanelUI display = Shown<MailDisplayPanelUI>();
		Assert.Equal(InGameMail.GetMailMessageTextString(gift.mailMessage), display.message.text);
		Assert.True(display.claimButton.gameObject.activeSelf);
		display.OnButtonClaim();
		Idle();
		for (int i = 0; i < items.Count; i++) {
			Assert.Equal(held[i] + items[i].Value, Account.GetInventoryQuantityByItemId(items[i].Key));
		}
		Assert.True(InGameMail.GetMessageByID(gift.mailMessage.messageID).claimed);
	}

	// The crafting rules: CanCraftRecipe checks one level and the gold (cost times count);
	// CanCraftRecipeRecursive also counts what sub-recipes can make from the stock (the power
	// cell from 2 scrap), for the count asked, as GetMaxNumberCraftable does (none when the
	// stock can't cover one).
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
		Assert.Equal(0, Crafter.GetMaxNumberCraftable(blaster));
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

	static string Text(string key, string fallback = "")
	{
		return LocalizationManager.Instance.GetLocalizedString(key, fallback);
	}

	static string Top()
	{
		return UIStateManager.Instance.PeekWindow("Menu").windowKey;
	}

	// The items the received items window was given.
	static string Received()
	{
		return UIStateManager.Instance.GetCurrentUIState("Menu")["RIPItems"];
	}

	// A server reply's account applied on the device.
	static void Apply(WWW reply, float timer)
	{
		Account.FromJSON(new JSONObject(reply.text, false));
	}

	// The stand-in's promo code redeemed, as Settings does: 20 gems, 5 scrap, 2 XP boosters and
	// 20 Scout disks.
	static void Welcome()
	{
		ClientRequests.Instance.RedeemPromoCode("WELCOME", Apply);
		Idle();
	}

	// A vendor stock slot's price: its count at the item's price in its money.
	static int Price(VendorManager.VendorItem slot)
	{
		StatItemJaltaria item = InventoryManager.GetItemById(slot.itemId);
		return slot.count * (slot.useGameMoney ? item.gamePrice.IntValue : item.premiumPrice.IntValue);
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
	#endregion
}
