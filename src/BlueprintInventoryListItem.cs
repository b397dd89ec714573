/*
 * Inventory list entry specialised for blueprints: its icon shows the item the blueprint crafts,
 * and each item change refreshes craftability markers. The highlight appears when a recipe is
 * found that cannot be crafted now. The ready group appears when craftability is READY; the
 * no-progress group and a greyed material on every child icon appear when it is NONE. Selection is
 * mirrored onto selectedGroup both in the setter and after each refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlueprintInventoryListItem : InventoryListItem
{
    public Image highlightImg;
    public GameObject readyGroup;
    public GameObject noProgressGroup;
    public GameObject selectedGroup;
    public Material noProgressMat;

    public override bool IsSelected
    {
        get
        {
            return base.IsSelected;
        }

        set
        {
            base.IsSelected = value;
            if (this.selectedGroup != null)
            {
                this.selectedGroup.SetActive(this.IsSelected);
            }
        }
    }

    protected override LootItem GetItemForIcon()
    {
        StatItemJaltaria craftedItem = ToolTipComponent.GetBlueprintCraftedItem(this.Item);
        if (craftedItem != null)
        {
            return craftedItem.LootItem;
        }
        else
        {
            // Falls back to the blueprint's own item when no crafted item is found.
            return item.LootItem;
        }
    }

    protected override void OnStatItemChanged()
    {
        base.OnStatItemChanged();

        // Non-blueprint items skip all the craftability markers and only update their selection.
        if (this.Item != null && this.Item.LootItem.type == LootItem.ItemType.BLUEPRINT)
        {
            RecipeRecord recipe = Crafter.GetRecipeByID(this.Item.LootItem.recipeID);

            if (highlightImg != null)
            {
                if (recipe != null && !Crafter.CanCraftRecipeRecursive(recipe, AccountManager.Instance.Inventory, 1))
                {
                    highlightImg.gameObject.SetActive(true);
                }
                else
                {
                    highlightImg.gameObject.SetActive(false);
                }
            }

            StatItemJaltaria craftedItem = ToolTipComponent.GetBlueprintCraftedItem(this.Item);
            if (craftedItem != null && readyGroup != null && noProgressGroup != null)
            {
                CraftabilityState craftable = Crafter.GetItemCraftability(craftedItem.itemId, false);

                // The ready group is reset first, so it shows only when the state is READY.
                readyGroup.SetActive(false);
                if (noProgressGroup != null)
                {
                    noProgressGroup.SetActive(craftable == CraftabilityState.NONE);
                }

                if (craftable == CraftabilityState.READY)
                {
                    readyGroup.SetActive(true);
                }

                // Includes inactive icons; setting a null material returns each image to its
                // default look.
                IconBase[] icons = this.GetComponentsInChildren<IconBase>(true);
                foreach (IconBase icon in icons)
                {
                    icon.iconImage.material = (craftable == CraftabilityState.NONE) ? noProgressMat : null;
                }
            }
        }

        if (this.selectedGroup != null)
        {
            this.selectedGroup.SetActive(this.IsSelected);
        }
    }

    /// <summary>
    /// The call to action shows only when the item is marked new and ShowCTA allows it.
    /// </summary>
    public override bool ShouldShowCTA()
    {
        return AccountManager.Instance.ItemIsOLNew(this.Item.itemId) && this.ShowCTA;
    }
}
