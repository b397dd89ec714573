/*
 * Shows a recipe item's tooltip data and, from the craft button, replaces the WhereToFind window
 * with the Crafting window with this item preselected.
 */
using Prime31;
using UnityEngine;
using UnityEngine.UI;

public class CraftingSourceUI : MonoBehaviour
{
	public void Init(StatItemJaltaria recipeItemIn)
	{
		this.recipeItem = recipeItemIn;
		RectTransform anchor = base.gameObject.GetComponent<RectTransform>();
		this.rcpTTC.PopulateTooltipData(this.recipeItem, anchor, false);
		RecipeRecord recipeByID = Crafter.GetRecipeByID(recipeItemIn.LootItem.recipeID);
	}

	// Sets the UI to the Crafting menu
	public void OnCraftButtonClick()
	{
		UIStateManager.Instance.PopWindow("WhereToFind");
		// The item id is pushed before the Crafting window is pushed.
		UIStateManager.Instance.PushCurrentSceneVar("CraftingSelectedItemIDInitial", this.recipeItem.itemId.ToString());
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "Crafting");
	}

	public RecipeListTTC rcpTTC;

	protected StatItemJaltaria recipeItem;
}
