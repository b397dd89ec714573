/*
 * List entry for one recipe. Its setter labels the entry with the product's name and greys the
 * background image when Crafter reports that a single craft is not currently possible.
 */
using UnityEngine ;
using UnityEngine.UI ;

public class RecipeListItem : ListItemBase
{
	public Text recipeNameLabel;
    protected RecipeRecord item;

    public RecipeRecord Item
    {
        get
        {
			return item;
        }
        set
        {
            item = value;
            // With several products, the label keeps the last name that resolves.
            foreach (int itemId in item.products.Keys)
			{
				if(recipeNameLabel != null)
				{
					LootItem itemRecord = LootItem.GetItemById(itemId);
		
					if(itemRecord != null)
					{
						recipeNameLabel.text = itemRecord.name;
					}
				}
			}
			if (!Crafter.CanCraftRecipeRecursive(item, AccountManager.Instance.Inventory, 1))
			{
				Image im = GetComponent<Image>();
				im.color = Color.gray;
			}
        }
    }
}
