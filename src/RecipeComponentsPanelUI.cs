/*
 * Drives the crafting panel for one recipe: it lists products and components scaled by a chosen
 * craft count, shows the scaled coin cost and handles the craft button. Init must run first,
 * because every other method reads the stored recipe and the maximum craftable count that Init
 * computes. The count buttons and the input field clamp the count and call UpdateCraftCount to
 * refresh the lists and the cost. HandleCraftClick checks coins, craftability and equipped items
 * before it calls DoCraft.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RecipeComponentsPanelUI : MonoBehaviour
{
	public Text itemNameText;
	public Text craftCostText;
	public RecipeItemList componentList;
	public RecipeItemList productList;
	public Button craftButton;
	public GameObject craftButtonGlow;

	public Color craftCostOKColor = Color.white;
	public Color craftCostInvalidColor = Color.red;
	
	public UnityEngine.UI.InputField craftCountInput;
	public UnityEngine.UI.Button incrementCraftCountButton;
	public UnityEngine.UI.Button DecrementCraftCountButton;
	
	protected RecipeRecord recipe;
	protected int craftCount = 1;
	/// <summary>
	/// Upper bound for the craft count, taken from Crafter in Init and refreshed only when Init or
	/// Refresh runs again.
	/// </summary>
	protected int maxQTYCraftable = 0;
	
	public void Init(RecipeRecord inRecipe)
	{
		recipe = inRecipe;
		craftCount = 1;
		maxQTYCraftable = Crafter.GetMaxNumberCraftable(recipe);

		componentList.Init();
		productList.Init();

		// With several products, the name label ends up showing the last product that resolves.
		foreach (KeyValuePair<int, int> kvp in inRecipe.products)
		{
			int itemId = kvp.Key;
			LootItem itemRecord = LootItem.GetItemById(itemId);

			if (itemRecord != null)
			{
				itemNameText.text = itemRecord.name;
			}
		}

		UpdateCraftCount();
		EnableCraftButtonAndUpdate();
	}

	public void UpdateCraftCount()
	{
		craftCountInput.text = craftCount.ToString();
		craftCountInput.textComponent.text = craftCount.ToString();
		productList.UpdateList(recipe.products, true, craftCount);
		componentList.UpdateList(recipe.components, false, craftCount);
		UpdateCraftCost();
	}
	
	public void UpdateCraftCost()	
	{
		// Cost scales linearly; for example, a recipe cost of 50 with a count of 3 shows 150, in
		// red when that is more than the player's coins.
		int cost = recipe.cost * craftCount;
		craftCostText.text = cost.ToString();
		if(recipe != null && cost > AccountManager.Instance.GameMoney)
		{
			craftCostText.color = craftCostInvalidColor;
		}
		else
		{
			craftCostText.color = craftCostOKColor;
		}
	}
	
	/// <summary>
	/// Stops at maxQTYCraftable, but the lists and cost are refreshed either way.
	/// </summary>
	public void OnClickIncrement()
	{
		if(craftCount + 1 <= maxQTYCraftable)
		{
			craftCount++;
		}
		
		UpdateCraftCount();
	}
	
	/// <summary>
	/// Never lowers the count below 1.
	/// </summary>
	public void OnClickDecrement()
	{
		if(craftCount - 1 >= 1)
		{
			craftCount--;
		}
		UpdateCraftCount();
	}
	
	/// <summary>
	/// Text that is not a number leaves the count unchanged. Numbers are clamped to the range 0 to
	/// maxQTYCraftable, so 99 with a maximum of 4 becomes 4. Unlike the buttons, this path allows a
	/// count of 0.
	/// </summary>
	public void OnInputValChanged()
	{
		int inputAmount = craftCount;
		if(int.TryParse(craftCountInput.text, out inputAmount))
		{
			if(inputAmount < 0)
				inputAmount = 0;
			
			if(inputAmount > maxQTYCraftable)
				inputAmount = maxQTYCraftable;
			
			if(inputAmount >= 0 && inputAmount <= maxQTYCraftable)
				craftCount = inputAmount;
		}
		
		UpdateCraftCount();
	}
	
	private void OpenBuyGold()
	{
		GameMoneyPopupUI.StartBuyGoldPopup();
	}
	
	/// <summary>
	/// Without enough coins, the required amount is stored for the buy-gold popup and a yes/no box
	/// offers to open it, and the button stays enabled. Otherwise the button is disabled until the
	/// player cancels or a failed check re-enables it.
	/// </summary>
	public void HandleCraftClick()
	{
		int cost = recipe.cost * craftCount;
		if(recipe != null && cost > AccountManager.Instance.GameMoney)
		{
			UIStateManager.Instance.PushCurrentSceneVar("GameMoneyBuyRequiredCoins", cost.ToString());
			
			string msg = LocalizationManager.Instance.GetLocalizedString("loot_error_notenoughgold", "Not enough Coins!");
			msg += "\n";
			msg += LocalizationManager.Instance.GetLocalizedString("auto_key_would_you_like_to_buy_more_qstn","Would you like to buy more?");

			MenuUIManager.Instance.ShowYesNoBox(msg, OpenBuyGold);
            return;
		}

		DisableCraftButton();
		
		if (Crafter.CanCraftRecipeRecursive(recipe, AccountManager.Instance.Inventory, craftCount))
		{
			HashSet<StatItemJaltaria> equippedItemsAffected;
			HashSet<CharacterJaltaria> charactersAffected;

			if (Crafter.CraftingWillConsumeEquippedItem(recipe, craftCount, out equippedItemsAffected, out charactersAffected))
			{
				string itemsListStr = string.Empty;
				foreach (StatItemJaltaria statItem in equippedItemsAffected)
				{
					string itemName = LocalizationManager.Instance.GetLocalizedString(statItem.LootItem.nameKey, statItem.LootItem.name);
					itemsListStr += itemName;
					itemsListStr += ", ";
				}
				// Removes the trailing ", " left by the loop, so "Sword, Shield, " becomes "Sword,
				// Shield".
				itemsListStr = itemsListStr.TrimEnd(new char[] {' '}).TrimEnd(new char[] {','});

				string charsListStr = string.Empty;
				foreach (CharacterJaltaria character in charactersAffected)
				{
					string charName = LocalizationManager.Instance.GetLocalizedString(character.Meta.characterNameKey, character.Meta.characterName);
					charsListStr += charName;
					charsListStr += ", ";
				}
				charsListStr = charsListStr.TrimEnd(new char[] {' '}).TrimEnd(new char[] {','});

				string msg = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_warn_craft_unequip", "Crafting would unequip {0} from {1}, are you sure?", itemsListStr, charsListStr);
				// Yes crafts; No re-enables the button through DontCraft.
				MenuUIManager.Instance.ShowYesNoBox(msg, DoCraft, DontCraft);
			}
			else
			{
				DoCraft();
			}
		}
		else
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_crafting_failed"));
                
			EnableCraftButtonAndUpdate();
		}
	}
	
    /// <summary>
    /// This method does not re-enable the craft button.
    /// </summary>
    public void DoCraft()
    {
		Crafter.CraftRecipe(recipe, craftCount);
    }

    public void DontCraft()
    {
        EnableCraftButtonAndUpdate();
    }
	
	public void DisableCraftButton()
	{
		craftButton.interactable = false;
	}
	
	/// <summary>
	/// The glow follows the button's interactable state from before this call; only after that is
	/// the button enabled.
	/// </summary>
	public void EnableCraftButtonAndUpdate()
	{
		UpdateCraftCost();
		
		if ((craftButton != null) && (craftButtonGlow != null))
		{
			craftButtonGlow.SetActive(craftButton.interactable);
		}
		craftButton.interactable = true;
	}

    /// <summary>
    /// Reruns Init with the same recipe, which resets the count to 1 and recomputes the maximum.
    /// </summary>
    public void Refresh()
    {
        Init(recipe);
    }
}
