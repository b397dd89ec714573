/*
 * Lets the player choose how many XP booster items to feed one character, previews the resulting
 * level, added XP and progress bar, then sends the consume request. FetchData rereads the
 * character JSON and item id from the scene's UI state on every UpdateDisplay. The XP per booster
 * is the count of the recipe product with id XP_ITEM_ITEMID. The increment, decrement and input
 * handlers adjust consumeQTYval and call ForceRefresh. On success, the level and XP from before
 * consuming and the updated character JSON are pushed as scene variables, and CharacterLevelUpInfo
 * opens.
 */
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumeXPWindow : BaseWindow
{
	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		base.Init(f, w, editorMode);
	}

	protected override void OnDestroy()
	{
		if (this.chrGO != null)
		{
			UnityEngine.Object.Destroy(this.chrGO);
		}
		base.OnDestroy();
	}

	protected void FetchData(string sceneKey)
	{
		Dictionary<string, string> currentUIState = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		string itemIdText = string.Empty;
		// Each fetch builds the character on a new GameObject, so the previous holder is destroyed
		// first; OnDestroy removes the last one.
		if (this.chrGO != null)
		{
			UnityEngine.Object.Destroy(this.chrGO);
		}
		string characterJson;
		if (currentUIState.TryGetValue("ConsumeXPCharacter", out characterJson))
		{
			this.chrGO = new GameObject();
			this.consumeXPChar = CharacterJaltaria.FromJSON(this.chrGO, new JSONObject(characterJson, false));
			// Captured before any consuming, for the level-up window opened after a successful
			// request.
			this.prevXP = this.consumeXPChar.XP;
			this.prevLevel = this.consumeXPChar.Level;
		}
		else
		{
			this.consumeXPChar = null;
			this.prevXP = 0;
			this.prevLevel = 0;
		}
		if (currentUIState.TryGetValue("ConsumeXPItemID", out itemIdText) && int.TryParse(itemIdText, out this.consumeXPItemID))
		{
			this.consumeItem = LootItem.GetItemById(this.consumeXPItemID);
			if (this.consumeItem != null && this.consumeItem.type == LootItem.ItemType.CONSUMABLE_XP)
			{
				RecipeRecord recipeByID = Crafter.GetRecipeByID(this.consumeItem.recipeID);
				if (recipeByID != null && recipeByID.products != null && recipeByID.products.Count > 0 && recipeByID.products.ContainsKey(XP_ITEM_ITEMID))
				{
					// The XP_ITEM_ITEMID product's count is the XP each booster adds.
					this.xpQTYPerItem = recipeByID.products[XP_ITEM_ITEMID];
					// The quantity is forced to zero when none are owned or the character is
					// already at max level; otherwise it is kept across refreshes.
					if (AccountManager.Instance.GetInventoryQuantityByItemId(this.consumeXPItemID) <= 0)
					{
						this.consumeQTYval = 0;
					}
					if (this.prevLevel >= CharacterJaltaria.GetMaxLevel())
					{
						this.consumeQTYval = 0;
					}
				}
			}
			else
			{
				this.consumeItem = null;
			}
		}
	}

	public override void UpdateDisplay(string sceneKey)
	{
		this.FetchData(sceneKey);
		if (this.consumeItem != null && this.consumeXPChar != null)
		{
			this.consumeQTY.text = this.consumeQTYval.ToString();
			this.consumeQTY.textComponent.text = this.consumeQTYval.ToString();
			this.itemName.text = this.consumeItem.name;
			this.itemQTY.text = AccountManager.Instance.GetInventoryQuantityByItemId(this.consumeXPItemID).ToString();
			this.characterName.text = this.consumeXPChar.Meta.characterName;
			this.beforeLevel.text = this.consumeXPChar.Level.ToString();
			// The preview adds xpQTYPerItem times the quantity to current XP and converts the
			// total to a level; reaching max level there blocks further increments.
			int addedXP = this.xpQTYPerItem * this.consumeQTYval;
			int xp = this.consumeXPChar.XP + addedXP;
			int levelByXP = CharacterJaltaria.GetLevelByXP(xp);
			this.maxLevelReached = (levelByXP >= CharacterJaltaria.GetMaxLevel());
			string afterLevelText = levelByXP.ToString();
			// Bounce plays only when the shown text actually changes.
			if (this.afterLevelAnimator != null && afterLevelText != this.afterLevel.text)
			{
				this.afterLevelAnimator.Play("Bounce");
			}
			this.afterLevel.text = afterLevelText;
			string xpAddedText = "+" + addedXP + " XP";
			if (this.xpAddedAnimator != null && xpAddedText != this.xpAdded.text)
			{
				this.xpAddedAnimator.Play("Bounce");
			}
			this.xpAdded.text = xpAddedText;
			int minXPForLevel = this.consumeXPChar.GetMinXPForLevel(this.consumeXPChar.Level);
			int minXPForNextLevel = this.consumeXPChar.GetMinXPForLevel(this.consumeXPChar.Level + 1);
			// The bar shows progress inside the current level: with level minimums 1000 and 1500
			// and a previewed 1250 XP it reads 0.5, capped at 1 past the next level.
			float value = (float)(xp - minXPForLevel) / (float)(minXPForNextLevel - minXPForLevel);
			if (value > 1f)
			{
				value = 1f;
			}
			this.xpBar.value = value;
			// The icon is instantiated from the prefab on first display and reused after that.
			if (this.lootIcon != null)
			{
				this.lootIcon.Init(this.consumeItem, this.lootIconFrame, false);
			}
			else if (this.lootIconPrefab != null)
			{
				GameObject lootIconGO = UnityEngine.Object.Instantiate<GameObject>(this.lootIconPrefab);
				this.lootIcon = lootIconGO.GetComponent<LootIcon>();
				this.lootIcon.Init(this.consumeItem, this.lootIconFrame, false);
			}
			this.incrementButton.interactable = !this.maxLevelReached;
			this.decrementButton.interactable = (this.consumeQTYval > 0);
			this.confirmButton.interactable = (this.consumeQTYval > 0);
		}
		base.UpdateDisplay(sceneKey);
	}

	public void OnClickIncrement()
	{
		if (this.consumeQTYval + 1 <= AccountManager.Instance.GetInventoryQuantityByItemId(this.consumeXPItemID) && !this.maxLevelReached)
		{
			this.consumeQTYval++;
		}
		this.ForceRefresh();
	}

	public void OnClickDecrement()
	{
		// This button never takes the quantity below 1; a quantity already at 0 stays there.
		if (this.consumeQTYval - 1 >= 1)
		{
			this.consumeQTYval--;
		}
		this.ForceRefresh();
	}

	public void OnInputValChanged()
	{
		int quantity = this.consumeQTYval;
		// Typed values are clamped between zero and the owned count; non-numeric text leaves the
		// quantity unchanged.
		if (int.TryParse(this.consumeQTY.text, out quantity))
		{
			if (quantity < 0)
			{
				quantity = 0;
			}
			int inventoryQuantityByItemId = AccountManager.Instance.GetInventoryQuantityByItemId(this.consumeXPItemID);
			if (quantity > inventoryQuantityByItemId)
			{
				quantity = inventoryQuantityByItemId;
			}
			if (quantity >= 0 && quantity <= inventoryQuantityByItemId)
			{
				int levelByXP = CharacterJaltaria.GetLevelByXP(this.consumeXPChar.XP + this.xpQTYPerItem * quantity);
				// A quantity that would reach max level is lowered to the smallest one that still
				// does. With 100 XP per item and 250 XP to max, typing 10 counts down to i = 2 and
				// sets 3.
				if (levelByXP >= CharacterJaltaria.GetMaxLevel())
				{
					int i = quantity;
					while (i > 0 && CharacterJaltaria.GetLevelByXP(this.consumeXPChar.XP + this.xpQTYPerItem * i) >= CharacterJaltaria.GetMaxLevel())
					{
						i--;
					}
					quantity = i + 1;
				}
				this.consumeQTYval = quantity;
			}
		}
		this.ForceRefresh();
	}

	public void OnClickConfirm()
	{
		// A character already at max level when the data was fetched gets a message instead of a
		// request.
		if (this.prevLevel >= CharacterJaltaria.GetMaxLevel())
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("key_max_level_reached", "Max level reached!"), null, false);
		}
		else if (Consumables.CanConsumeItem(this.consumeXPItemID, this.consumeQTYval))
		{
			ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("msg_wait_consume_xp", "Consuming XP boosters"), 3f);
			ClientRequests.Instance.ConsumeItem(new ClientRequests.WwwRequestArrivedOrTimedOut(this.ReceiveConsumeItemResults), this.consumeXPItemID, this.consumeQTYval, this.consumeXPChar.Meta.id);
		}
	}

	public void ReceiveConsumeItemResults(WWW request, float timer)
	{
		ModeManager.Instance.HideWaitingBox();
		if (ClientRequests.DidRequestError(request, timer, "ConsumeItem"))
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_consume_xp_failed", "Failed to consume XP Boosters!"), null, false);
		}
		else
		{
			// Account data is refreshed from the response, then the character is re-read by id so
			// postLevel reflects the consumed XP.
			AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
			this.consumeXPChar = CharacterManager.Instance.characters[this.consumeXPChar.Meta.id];
			this.postLevel = this.consumeXPChar.Level;
			UIStateManager.Instance.PushCurrentSceneVar("PreviousLevelLevelUp", this.prevLevel.ToString());
			UIStateManager.Instance.PushCurrentSceneVar("PreviousXPLevelUp", this.prevXP.ToString());
			UIStateManager.Instance.PushCurrentSceneVar("ConsumeXPCharacter", this.consumeXPChar.ToJSON().ToString());
			this.OnClose();
			this.OpenOther("CharacterLevelUpInfo");
		}
	}

	protected const int XP_ITEM_ITEMID = 1;

	public RectTransform lootIconFrame;

	public GameObject lootIconPrefab;

	public Text itemName;

	public Text itemQTY;

	public Text characterName;

	public Text xpAdded;

	public Animator xpAddedAnimator;

	public Text beforeLevel;

	public Text afterLevel;

	public Animator afterLevelAnimator;

	public Slider xpBar;

	public InputField consumeQTY;

	public Button incrementButton;

	public Button decrementButton;

	public Button confirmButton;

	protected LootItem consumeItem;

	protected int consumeXPItemID = -1;

	protected int xpQTYPerItem;

	protected int prevXP;

	protected int prevLevel;

	protected int postLevel;

	protected int consumeQTYval = 1;

	protected bool maxLevelReached;

	protected LootIcon lootIcon;

	protected CharacterJaltaria consumeXPChar;

	protected GameObject chrGO;
}
