/// <summary>
/// Tooltip helpers shared by the item lists and panels.
/// </summary>
public class ToolTipComponent
{
	/// <summary>
	/// For a blueprint, the item its recipe crafts (the recipe's first product); null for any other
	/// item, or when the recipe or product is unknown.
	/// </summary>
	public static StatItemJaltaria GetBlueprintCraftedItem(StatItemJaltaria blueprint)
	{
		if (blueprint == null || blueprint.LootItem == null || blueprint.LootItem.type != LootItem.ItemType.BLUEPRINT)
		{
			return null;
		}

		RecipeRecord recipe = Crafter.GetRecipeByID(blueprint.LootItem.recipeID);
		if (recipe == null)
		{
			return null;
		}

		foreach (int productId in recipe.products.Keys)
		{
			return InventoryManager.GetItemById(productId);
		}
		return null;
	}
}
