/*
 * Shows the item that a recipe crafts: it assigns the recipe to a list item, builds or reuses a
 * loot icon, prints the owned quantity and applies tooltip settings. Init resolves the crafted
 * item through Crafter and ToolTipComponent. If that lookup yields null, only the recipe and the
 * list item are updated. OnWhereToFindClick uses the item resolved by the most recent Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeDescriptionPanelUI : MonoBehaviour
{
	public RecipeListItem listItem;
	public RectTransform iconFrame;
	public GameObject lootIconPrefab;
	public Text stockCountText;
	protected LootIcon lootIcon;
	protected StatItemJaltaria craftedItem;
	protected RecipeRecord recipe;
	
	public ToolTipSettings itemToolTipSettings;
	public VerticalContentContainer contentContainer;

	public void Init(RecipeRecord inRecipe)
	{
		recipe = inRecipe;
		listItem.Item = inRecipe;
		
		int rewardId = Crafter.GetRecipeItemID(recipe.id);
		StatItemJaltaria statItem = InventoryManager.GetItemById(rewardId);
		craftedItem = ToolTipComponent.GetBlueprintCraftedItem(statItem);
		if (craftedItem != null)
		{
			// An existing icon is reinitialised, so repeated Init calls do not instantiate a
			// second icon.
			if (lootIcon != null)
			{
				lootIcon.Init(craftedItem.LootItem == null ? null : craftedItem.LootItem, iconFrame, false);
			}
			else if (lootIconPrefab != null)
			{
				GameObject iconGo = Instantiate(lootIconPrefab) as GameObject;
				lootIcon = iconGo.GetComponent<LootIcon>();
				lootIcon.Init(craftedItem.LootItem == null ? null : craftedItem.LootItem, iconFrame, false);
			}
			
			int inventoryCount = AccountManager.Instance.GetInventoryQuantityByItemId(craftedItem.itemId);
			stockCountText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("in_stock", "In Stock: {0}", LocalizationManager.Instance.FormatNumber(inventoryCount));
			
			ToolTipManager.ApplyToolTipSettings(itemToolTipSettings, contentContainer, craftedItem, gameObject.GetComponent<RectTransform>());
		}
	}
	
	public void OnWhereToFindClick()
	{
		if (craftedItem != null)
		{
			// The item id is stored as a scene variable before the WhereToFind window is pushed.
			UIStateManager.Instance.PushCurrentSceneVar("WhereToFindItemID", craftedItem.itemId.ToString());
			UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "WhereToFind");
		}
	}
}
