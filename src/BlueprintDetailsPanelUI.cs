/*
 * Panel describing the item a blueprint crafts: its name, icon, owned count, tooltip content and
 * whether one craft is possible now. Start resets the panel to placeholders. Init resolves the
 * recipe and the crafted item from the blueprint, reuses a single icon across calls, and chooses
 * between the craftable and uncraftable groups. The where-to-find button stores the crafted item
 * id as a scene variable, then pushes the WhereToFind window on the current scene.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class BlueprintDetailsPanelUI : MonoBehaviour
{
    public Text itemNameText;
    public Text stockCountText;
    public RectTransform iconFrame;
    public GameObject lootIconPrefab;
    public ToolTipSettings itemToolTipSettings;
    public VerticalContentContainer contentContainer;
    public GameObject craftableGroup;
    public GameObject unCraftableGroup;

    protected RecipeRecord recipe;
    protected StatItemJaltaria recipeItem;
    /// <summary>
    /// Created on the first Init that finds a crafted item, then re-initialised on later calls
    /// instead of being instantiated again.
    /// </summary>
    protected LootIcon lootIcon;
    protected StatItemJaltaria craftedItem;

    public void Start()
    {
        itemNameText.text = "--";
        stockCountText.text = "--";

        craftableGroup.SetActive(false);
        unCraftableGroup.SetActive(true);
    }

    public void Init(StatItemJaltaria inRecipeItem)
    {
        // Each Init starts out uncraftable; if no crafted item is found, the panel stays that way
        // and the texts keep their previous values.
        craftableGroup.SetActive(false);
        unCraftableGroup.SetActive(true);

        recipeItem = inRecipeItem;

        if (recipeItem.LootItem != null)
            recipe = Crafter.GetRecipeByID(recipeItem.LootItem.recipeID);

        int recipePseudoID = inRecipeItem.itemId;

        LootItem recipeLootItem = recipeItem.LootItem;

        craftedItem = ToolTipComponent.GetBlueprintCraftedItem(recipeItem);

        if (recipeLootItem != null && craftedItem != null)
        {
            itemNameText.text = LocalizationManager.Instance.GetLocalizedString(craftedItem.LootItem.nameKey, craftedItem.LootItem.name);

            if (lootIcon != null)
            {
                lootIcon.Init((craftedItem != null) ? craftedItem.LootItem : null, this.iconFrame, false);
            }
            else if (lootIconPrefab != null)
            {
                // Create an icon
                GameObject icon = UnityEngine.Object.Instantiate(lootIconPrefab) as GameObject;
                lootIcon = icon.GetComponent<LootIcon>();
                lootIcon.Init((craftedItem != null) ? craftedItem.LootItem : null, iconFrame, false);
            }

            int stockedCount = AccountManager.Instance.GetInventoryQuantityByItemId(craftedItem.itemId);
            // The count shown is for the crafted item, not for the blueprint itself.
            stockCountText.text = LocalizationManager.Instance.FormatNumber(stockedCount);

            ToolTipManager.ApplyToolTipSettings(this.itemToolTipSettings, this.contentContainer, this.recipeItem, base.gameObject.GetComponent<RectTransform>());

            if (craftableGroup != null && unCraftableGroup != null)
            {
                // Checks one craft of the recipe against the current inventory, recursively.
                bool isCraftable = Crafter.CanCraftRecipeRecursive(recipe, AccountManager.Instance.Inventory, 1);
                craftableGroup.SetActive(isCraftable);
                unCraftableGroup.SetActive(!isCraftable);
            }
        }
    }

    public void OnWhereToFindClick()
    {
        if (craftedItem != null)
        {
            // The variable is pushed before the window, so it is already present when the window
            // opens.
            UIStateManager.Instance.PushCurrentSceneVar("WhereToFindItemID", craftedItem.itemId.ToString());
            UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "WhereToFind");
        }
    }
}
