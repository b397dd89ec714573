using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// What a mission does to the account at the server, read back on the device: the stamina its
// start costs, the gems each revive costs, and on completion the loot the summary shows, the
// day's completions and a relay's next leg.
public class MissionAccountTests
{
	static AccountManager Account { get { return AccountManager.Instance; } }

	// city1, started from the menu, costs its stamina; after the completion's reply
	// the account holds the loot rolled in the run (a loot tube's table, rolled as the level rolls
	// it), as the summary shows it: XP to the fighter, coins and items; the level counts each
	// completion today, replays too, keeping the best score.
	[Fact]
	public void AMissionsStaminaAndLootLandInTheAccount()
	{
		ToMenu();
		CharacterJaltaria fighter = CharacterManager.Instance.SelectedCharacter;
		float stamina = Account.Stamina;
		int gold = Account.GameMoney, xp = fighter.XP, scrap = Account.GetInventoryQuantityByItemId(3001);
		LevelDetails city1 = LevelLoader.GetLevelDetailsByKey("city1");
		Play(city1);
		GameStart.Until(() => Account.Stamina < stamina - city1.staminaCost + 0.5f);
		Assert.InRange(Account.Stamina, stamina - city1.staminaCost - 0.01f, stamina - city1.staminaCost + 0.5f);
		LootManager.Instance.RollLoot(city1.lootTubeLootTable, 0);
		Assert.NotEmpty(LootManager.Instance.SavedLoot);
		Complete();

		Assert.Equal(gold + Looted(LootItem.ItemType.MONEY), Account.GameMoney);
		Assert.Equal(xp + Looted(LootItem.ItemType.XP), CharacterManager.Instance.characters[fighter.Meta.id].XP);
		Assert.Equal(scrap + LootManager.Instance.SavedLoot.Where(x => x.itemId == 3001).Sum(x => x.count), Account.GetInventoryQuantityByItemId(3001));
		Assert.Equal(1, Account.LevelScores["city1"].dailyCount);

		int best = Account.GetScoreForLevel("city1");
		gold = Account.GameMoney;
		Object.FindObjectOfType<MissionSummary>().OnReplayButtonTouch();
		GameStart.Running();
		LootManager.Instance.RollLoot(city1.lootTubeLootTable, 0); // from the seed the first run's rolls moved on
		Complete();
		Assert.Equal(gold + Looted(LootItem.ItemType.MONEY), Account.GameMoney);
		Assert.Equal(System.Math.Max(best, Level.Instance.GetLevelStatus().score), Account.GetScoreForLevel("city1"));
		Assert.Equal(2, Account.LevelScores["city1"].dailyCount);
	}

	// With 40 gems (100 less two energy buys of 30), revives cost 10 then 20 gems, each
	// offer showing the gems the last revive left; the third offer shows 10 and its 40-gem revive
	// is refused: the player stays dead.
	[Fact]
	public void EachReviveOfferShowsTheGemsLeftAndAnUnaffordableReviveIsRefused()
	{
		ToMenu();
		MenuCurrencyIndicatorMgr hud = Object.FindObjectOfType<MenuCurrencyIndicatorMgr>();
		for (int buy = 0; buy < 2; buy++) {
			ClientRequests.Instance.BuyStamina(hud.ReceiveBuyStaminaResults);
			GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
		}
		Assert.Equal(40, Account.PremiumMoney);
		Play(LevelLoader.GetLevelDetailsByKey("city1"));
		PayToReviveUI offer = null;
		for (int revive = 0; revive < 3; revive++) {
			PlayerController player = GameManager.Instance.Player;
			player.TakeDamage(null, StatWeapon.DamageTypes.NONE, player.MaxHealth, true);
			GameStart.Until(() => (offer = Object.FindObjectOfType<PayToReviveUI>()) != null);
			Assert.Equal(new[] { "40", "30", "10" }[revive], offer.premiumBalanceText.text);
			Assert.Equal(new[] { "10", "20", "40" }[revive], offer.costText.text);
			offer.HandleYesClick();
			if (revive < 2) {
				GameStart.Running();
				Assert.Equal(revive + 1, GameManager.Instance.ReviveCount);
			}
		}
		GameStart.Until(() => offer.yesButton.interactable);
		Assert.True(MenuUIManager.Instance.msgBox.gameObject.activeSelf);
		Assert.Equal(2, GameManager.Instance.ReviveCount);
		Assert.True(GameManager.Instance.Player.IsDead);
		Assert.Equal(10, Account.PremiumMoney);
	}

	// The relay panel's leg completed with the selected fighter is kept as today's leg
	// (relaymode), so the relay moves on to its next leg and the first is marked with that
	// fighter.
	[Fact]
	public void ACompletedRelayLegMovesTheRelayToItsNextLeg()
	{
		ToMenu();
		Object.FindObjectOfType<MenuHUDButtonFuncs>().OpenRelayMissionPanel();
		GameStart.Until(() => Object.FindObjectOfType<RelayModeWindow>() != null);
		string first = Object.FindObjectOfType<RelayModeWindow>().SelectedLevelKey;
		Assert.Equal(0, RelayManager.GetIndexForLevelKeyInCurrentRelay(first));
		Assert.Equal(0, RelayManager.GetCurrentLevelLegIndex());
		Play(LevelLoader.GetLevelDetailsByKey(first));
		Complete();
		Assert.Equal(1, RelayManager.GetCurrentLevelLegIndex());
		Assert.Equal(CharacterManager.Instance.SelectedCharacter.Meta.id, RelayManager.GetCharacterForLevel(first));
	}

	// ---- helpers ----

	// At the menu once the launch's and the menu's own ServerUpdate are answered (a mission
	// loaded before the second answer loses it).
	static void ToMenu()
	{
		GameStart.ToMenu();
		EngineHost.RunUntil(() => GameStart.Server.Commands.Count(c => c == "ServerUpdate") >= 2, 1f);
		GameStart.Until(() => !ClientRequests.Instance.IsWaitingOnResponses());
	}

	// The mission preview's Go, until the run is under way.
	static void Play(LevelDetails level)
	{
		Assert.True(LevelLoader.LoadLevel(LevelLoader.GetZoneDetailsFromLevel(level), level, CharacterManager.Instance.SelectedCharacter));
		GameStart.Running();
	}

	// The player enters the last room's checkpoint (the physics engine's part), and the server's
	// reply to the completion is applied.
	static void Complete()
	{
		Checkpoint checkpoint = Object.FindObjectOfType<Checkpoint>();
		typeof(Checkpoint).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(checkpoint, new object[] { GameManager.Instance.Player.GetComponent<Collider>() });
		GameStart.Until(() => GameManager.Instance.CurrentGameState == GameManager.GameState.MISSION_COMPLETE && !GameManager.Instance.MissionStatusUpdateInProgress);
	}

	// What the run's loot gave of a type, as MissionSummary counts it.
	static int Looted(LootItem.ItemType type)
	{
		return LootManager.Instance.SavedLoot.Where(x => x.LootItem != null && x.LootItem.type == type).Sum(x => x.count);
	}
}
