using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tooltip content listing what a blueprint's recipe needs (and, when asked, what it makes).
/// </summary>
public class RecipeListTTC : MonoBehaviour
{
	public Text itemNameText;
	public RecipeItemList componentList;
	public RecipeItemList productList;

	/// <summary>
	/// anchor is the rect of the panel showing this content; the lists keep their own layout.
	/// Items without a known recipe leave both lists empty.
	/// </summary>
	public void PopulateTooltipData(StatItemJaltaria recipeItem, RectTransform anchor, bool showProducts)
	{
		if (itemNameText != null)
		{
			itemNameText.text = (recipeItem != null && recipeItem.LootItem != null) ? recipeItem.LootItem.name : string.Empty;
		}

		RecipeRecord recipe = (recipeItem != null && recipeItem.LootItem != null) ? Crafter.GetRecipeByID(recipeItem.LootItem.recipeID) : null;

		if (componentList != null)
		{
			componentList.Init();
			if (recipe != null)
			{
				componentList.UpdateList(recipe.components, false, 1);
			}
			else
			{
				componentList.Clear();
			}
		}

		if (productList != null)
		{
			productList.gameObject.SetActive(showProducts);
			if (showProducts)
			{
				productList.Init();
				if (recipe != null)
				{
					productList.UpdateList(recipe.products, true, 1);
				}
				else
				{
					productList.Clear();
				}
			}
		}
	}
}
