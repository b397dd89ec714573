using System.Linq;
using UnityEngine;
using Xunit;

// Pets: the pets page (MenuPetsUI), a swipe away from the first 3D menu, buys a pet
// through the store and the server, equips it to the pet slot, and the menu's player spawns with it.
public class PetTests
{
	const int Pet = 20001; // the sample data's pet (Resources/InventoryDb.csv)

	// Tapping the unowned pet previews it with the item table's prices; Buy and Yes send
	// PurchaseItem; the reply puts the pet in the inventory, paid that price, and the store's
	// purchase event equips it in slot 7. Closing the menu sends UpdateCharacter and the player
	// respawns its equipment with the pet.
	[Fact]
	public void ABoughtPetIsEquippedAndSpawnsWithThePlayer()
	{
		StatItemListItem row;
		MenuPetsUI pets = OpenPetsMenu(out row);
		int exceptions = EngineHost.ExceptionCount;
		Assert.Equal(Pet, row.Item.itemId);
		row.Selected();
		GameStart.Until(() => pets.buyButton.interactable);
		Assert.Equal("100", pets.costField.text); // Resources/InventoryStatsDb.json
		Assert.Equal("10", pets.premiumCostField.text);

		int gold = AccountManager.Instance.GameMoney, bought = Sent("PurchaseItem"), updates = Sent("UpdateCharacter");
		pets.HandleBuyPetClick();
		Assert.Equal("Buy Scrap Drone?", MenuUIManager.Instance.yesNoBox.msgText.text);
		MenuUIManager.Instance.yesNoBox.HandleYesClick();
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		GameStart.Until(() => fighter.EquippedIds[(int)EquipSlot.PET] == Pet);
		Assert.Equal(bought + 1, Sent("PurchaseItem"));
		Assert.Equal(1, AccountManager.Instance.GetInventoryQuantityByItemId(Pet));
		Assert.Equal(gold - 100, AccountManager.Instance.GameMoney);

		pets.Close();
		PlayerController player = MenuManager.Instance.Player;
		GameStart.Until(() => Sent("UpdateCharacter") == updates + 1 && player.CurrentCharacter.EquipSlots[(int)EquipSlot.PET] != null);
		Assert.NotNull(player.CurrentCharacter.EquipSlots[(int)EquipSlot.PET].GetComponent<PetController>());
		Assert.Equal(Pet, player.CurrentCharacter.EquipSlots[(int)EquipSlot.PET].ItemID);
		Assert.Equal(exceptions, EngineHost.ExceptionCount);
	}

	// The menu's rules: a pet the gold does not pay for can't be bought (its button stays off and
	// Buy asks nothing, sends nothing); tapping a pet the account owns equips it without buying and
	// hides the button.
	[Fact]
	public void ThePetsMenuBuysNoPetItCantPayForAndEquipsAnOwnedOne()
	{
		StatItemListItem row;
		MenuPetsUI pets = OpenPetsMenu(out row);
		AccountManager.Instance.GameMoney = InventoryManager.GetItemById(Pet).gamePrice.IntValue - 1;
		row.Selected();
		GameStart.Until(() => pets.petMeshLocationMarker.GetComponentInChildren<PetController>() != null);
		Assert.False(pets.buyButton.interactable);
		int bought = Sent("PurchaseItem");
		pets.HandleBuyPetClick();
		EngineHost.RunFrames(5);
		Assert.False(MenuUIManager.Instance.yesNoBox.gameObject.activeSelf);
		Assert.Equal(bought, Sent("PurchaseItem"));

		AccountManager.Instance.Inventory[InventoryManager.GetItemById(Pet)] = 1;
		row.Selected();
		Assert.Equal(Pet, CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)EquipSlot.PET]);
		Assert.False(pets.buyButton.gameObject.activeSelf);
	}

	// In a mission the equipped pet follows the player, and its ability, when its cooldown
	// allows, fetches the loot near the player (the room's loot tube), which then comes to him.
	[Fact]
	public void AnEquippedPetsAbilityFetchesTheLootNearThePlayerInAMission()
	{
		StatItemListItem row;
		OpenPetsMenu(out row);
		int exceptions = EngineHost.ExceptionCount;
		AccountManager.Instance.Inventory[InventoryManager.GetItemById(Pet)] = 1;
		row.Selected();
		MissionTests.Play("city0");
		GameStart.Running();
		PetController pet = Object.FindObjectOfType<PetController>();
		Assert.Same(GameManager.Instance.Player, pet.Owner);
		LootTableController tube = Object.FindObjectOfType<LootTableController>();
		Assert.False(tube.PlayerAttractActive);
		GameStart.Until(() => tube.PlayerAttractActive, 10f);
		Assert.True((pet.transform.position - tube.transform.position).magnitude < 1f);
		GameStart.Until(() => !tube.gameObject.activeSelf, 5f);
		Assert.NotEmpty(LootManager.Instance.SavedLoot);
		Assert.Equal(exceptions, EngineHost.ExceptionCount);
	}

	#region Helpers
	static int Sent(string command)
	{
		return GameStart.Server.Commands.Count(c => c == command);
	}

	// The pets page, swiped to from the first 3D menu of a relaunched app; row is the pet's row.
	// (The relaunch's last menu frame, after AccountManager is gone, logs the menu buttons'
	// exceptions, as in the game.)
	static MenuPetsUI OpenPetsMenu(out StatItemListItem row)
	{
		MenuTests.Relaunched();
		MenuTests.Swipe(-200f);
		MenuPetsUI pets = (MenuPetsUI)Assert.Single(MenuUIBase.openMenuStack);
		StatItemListItem shown = null;
		GameStart.Until(() => (shown = pets.petList.ListItems.OfType<StatItemListItem>().FirstOrDefault()) != null);
		row = shown;
		return pets;
	}
	#endregion
}
