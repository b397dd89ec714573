/*
 * Static crafting logic for the game. It holds the recipe list built by a RecipeReader and looks
 * up recipes by name or id, returning only those that pass Validate. It checks whether the player
 * can craft a recipe, either directly from stock and currency or by recursively crafting missing
 * components. CraftRecipe records what was requested and asks the server to craft it, and
 * ReceiveCraftRecipeResults handles the reply and fires the success or failure delegate. Recursive
 * checks share a cache keyed only by recipe name, so their results persist until
 * ClearCanCraftResursiveCache empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

/* Card Crafter Methods */

public delegate void OnCrafting();

public class Crafter
{
    /// <summary>
    /// Upper bound on the counting loop in GetMaxNumberCraftable, which returns this value when
    /// holdings never run short.
    /// </summary>
    public static int MAX_CRAFT_QTY = 100;

    /// <summary>
    /// Invoked by ReceiveCraftRecipeResults after a successful reply, and its failure partner after
    /// an errored one; a null delegate means nobody is told.
    /// </summary>
    public static OnCrafting OnCraftingSuccess = null;

    public static OnCrafting OnCraftingFailure = null;

    /// <summary>
    /// Stays null until CreateRecipes runs; LoadedRecipes reports exactly that.
    /// </summary>
    public static List<RecipeRecord> masterRecipeList = null;

    public static bool LoadedRecipes
    {
        get { return !(masterRecipeList == null); }
    }

    public static void CreateRecipes(RecipeReader reader)
    {
        masterRecipeList = reader.Process();
    }

    /// <summary>
    /// Linear scan that returns the first recipe whose name matches and that passes Validate; an
    /// invalid match is skipped, so a later valid duplicate can be returned. Returns null when the
    /// list isn't loaded or nothing matches.
    /// </summary>
    public static RecipeRecord GetRecipeByName(string recipeName)
    {
        if (masterRecipeList != null)
        {
            foreach (RecipeRecord recipe in masterRecipeList)
            {
                if (recipe.name == recipeName && recipe.Validate())
                {
                    return recipe;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as GetRecipeByName, but matching on id.
    /// </summary>
    public static RecipeRecord GetRecipeByID(string recipeID)
    {
        if (masterRecipeList != null)
        {
            foreach (RecipeRecord recipe in masterRecipeList)
            {
                if (recipe.id == recipeID && recipe.Validate())
                {
                    return recipe;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Callback passed to ClientRequests.CraftRecipe. The waiting box is hidden first on both
    /// paths. On success, the account is rebuilt from the response JSON before OnCraftingSuccess
    /// runs, so listeners see the updated state.
    /// </summary>
    public static void ReceiveCraftRecipeResults(WWW request, float timer)
    {
        ModeManager.Instance.HideWaitingBox();

        if (ClientRequests.DidRequestError(request, timer, "CraftRecipe"))
        {
            if (OnCraftingFailure != null)
            {
                OnCraftingFailure();
            }
            return;
        }
        else
        {
            JSONObject data = new JSONObject(request.text);
            AccountManager.Instance.FromJSON(data);

            if(OnCraftingSuccess != null)
            {
                OnCraftingSuccess();
            }

            return;
        }
    }

    /// <summary>
    /// Remembered so GetLastCraftedRecipeProductsWithCraftCount can scale the products once the
    /// server has replied.
    /// </summary>
    public static RecipeRecord lastCraftedRecipe = null;
    public static int lastCraftCount = 0;
    public static void CraftRecipe(RecipeRecord recipe, int craftCount = 1)
    {
        lastCraftedRecipe = recipe;
        lastCraftCount = craftCount;

        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("msg_loading"), 3f);

        // The server is sent the recipe name, not its id, along with the selected character's id
        // and the count.
        ClientRequests.Instance.CraftRecipe(ReceiveCraftRecipeResults, recipe.name, CharacterManager.Instance.SelectedCharacter.Meta.id, craftCount);
    }

    /// <summary>
    /// Direct check with no sub-crafting: the cost times the count must fit the balance, and each
    /// component's per-craft amount times the count must be held. Example: a component needing 2
    /// per craft, craftCount 3 and 5 held gives 5 &lt; 6, so false. A recipe with no components
    /// passes once the cost fits.
    /// </summary>
    public static bool CanCraftRecipe(RecipeRecord recipe, Dictionary<StatItemJaltaria, int> inventory, int gameMoneyBalance, int craftCount = 1)
    {
        if (!recipe.Validate())
        {
            return false;
        }

        //there's a natural limit on the cost that can be paid
        if (recipe.cost * craftCount > gameMoneyBalance)
        {
            return false;
        }

        foreach (KeyValuePair<int, int> kv in recipe.components)
        {
            StatItemJaltaria item = InventoryManager.GetItemById(kv.Key);

            // An item missing from the dictionary counts as none held, so the check fails.
            if (inventory.ContainsKey(item))
            {
                if (inventory[item] < kv.Value * craftCount)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    public static void ClearCanCraftResursiveCache()
    {
        canCraftRecursiveCache.Clear();
    }

    /// <summary>
    /// A cached answer is returned whatever craftCount is passed, because the key is only the
    /// recipe name. On a miss, the result is worked out by CanCraftRecipeRecursiveInternal against
    /// AccountManager's inventory and then stored.
    /// </summary>
    public static bool CanCraftRecipeRecursive(RecipeRecord recipe, Dictionary<StatItemJaltaria, int> inventory, int craftCount = 1)
    {
        if (!recipe.Validate())
        {
            return false;
        }
        if(canCraftRecursiveCache != null)
        {
            if(canCraftRecursiveCache.ContainsKey(recipe.name))
            {
                return canCraftRecursiveCache[recipe.name];
            }
        }
        bool bRecursive = CanCraftRecipeRecursiveInternal(recipe, craftCount);
        canCraftRecursiveCache[recipe.name] = bRecursive;
        return bRecursive;
    }

    protected static Dictionary<string, bool> canCraftRecursiveCache = new Dictionary<string, bool>();
    /// <summary>
    /// Builds the total stock that would be consumed, including components of sub-recipes needed to
    /// cover shortfalls, then confirms the account inventory holds each positive total.
    /// </summary>
    public static bool CanCraftRecipeRecursiveInternal(RecipeRecord recipe, int craftCount)
    {
        if (!recipe.Validate())
        {
            return false;
        }

        //Collect Total Components Needed
        Dictionary<int, int> required = new Dictionary<int, int>();
        Stack<string> visited = new Stack<string>();

        bool collect_result = CollectTotalComponentsRequiredToCraft(recipe, craftCount, ref required, visited);

        // False here means some component could neither be taken from stock nor crafted, or a
        // recipe cycle was found.
        if (collect_result == false)
        {
            return false;
        }

        //Check for Deficits
        foreach (KeyValuePair<int, int> kv in required)
        {
            StatItemJaltaria item = InventoryManager.GetItemById(kv.Key);

            // An entry can stay at zero when none of that item could be taken from stock and all
            // of it was crafted instead.
            if (kv.Value > 0) //if require more than 0 of this item - make sure we have enough
            {
                if (AccountManager.Instance.Inventory.ContainsKey(item))
                {
                    if (AccountManager.Instance.Inventory[item] < kv.Value)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }


        //this is all or nothing, yes if you are missing 50 you know otherwise too, but this is cleaner and more accurate
        return true;
    }

    /// <summary>
    /// Recursive walk that fills required with stock to consume. For each component it claims what
    /// stock is left after earlier claims. For any shortfall it recurses into a sub-recipe once per
    /// missing unit, with a count of 1. visited holds the names on the current path; a name seen
    /// again there returns false, which ends cycles. Every path that pushed a name pops it before
    /// returning.
    /// </summary>
    public static bool CollectTotalComponentsRequiredToCraft(RecipeRecord recipe, int craftCount, ref Dictionary<int, int> required, Stack<string> visited)
    {
        if (visited.Contains(recipe.name))
        {
            return false;
        }

        visited.Push(recipe.name);

        if (!recipe.Validate())
        {
            visited.Pop();
            return false;
        }

        foreach (KeyValuePair<int, int> kv in recipe.components)
        {
            int componentItemID = kv.Key;
            int componentAmount = kv.Value * craftCount;

            StatItemJaltaria requiredItem = InventoryManager.GetItemById(componentItemID);

            if (required.ContainsKey(componentItemID) == false)
            {
                required[componentItemID] = 0;
            }

            int additional = required[componentItemID];
            int have = 0;
            if (AccountManager.Instance.Inventory.ContainsKey(requiredItem))
            {
                have = AccountManager.Instance.Inventory[requiredItem];
            }
            // Worked example: 5 held, 3 already claimed, 4 needed gives excess 2, so yes is 2,
            // required becomes 5 and no is 2, which leads to two sub-crafts.
            int excess = have - additional;

            int yes = excess < componentAmount ? excess : componentAmount;

            required[componentItemID] = required[componentItemID] + yes;

            int no = componentAmount - yes; //AKA "deficit"

            if (no > 0) //NEED TO CRAFT THE MISSING
            {
                //find recipe to make the item.
                List<int> recipeItemIDs = null;

                // Only the first blueprint item that resolves to an item is used; the break after
                // its loop skips any others.
                if (ItemIsCrafted(componentItemID, out recipeItemIDs)) //there is a blueprint for it in the game, and that blueprint relates to a craftable item
                {
                    //get the recipe
                    foreach (int recipeItemID in recipeItemIDs)
                    {
                        StatItemJaltaria recipeItem = InventoryManager.GetItemById(recipeItemID);
                        if (recipeItem != null)
                        {
                            string subRecipeID = recipeItem.LootItem.recipeID;
                            RecipeRecord subRecipe = GetRecipeByID(subRecipeID);

                            // One sub-craft per missing unit ("no" already counts craftCount).
                            for (int i = 0; i < no; ++i)
                            {
                                // Each sub-craft adds to the same required map, so stock claimed
                                // by one unit is not counted again for the next.
                                if (CollectTotalComponentsRequiredToCraft(subRecipe, 1, ref required, visited) == false)
                                {
                                    visited.Pop();
                                    return false;
                                }
                            }

                            break;
                        }
                    }
                }
                else
                {
                    //the items needed are not satisfied, and cannot be
                    visited.Pop();
                    return false;
                }
            }
        }
        visited.Pop();
        return true;
    }

    /// <summary>
    /// Finds the first inventory item that is a BLUEPRINT for this recipe id; -1 means no
    /// blueprint, and callers accept only ids above 0.
    /// </summary>
    public static int GetRecipeItemID(string recipeID)
    {
        foreach (StatItemJaltaria item in InventoryManager.InventoryItems)
        {
            if (item.LootItem.type == LootItem.ItemType.BLUEPRINT && item.LootItem.recipeID == recipeID)
            {
                return item.itemId;
            }
        }

        return -1;
    }

    /// <summary>
    /// Collects blueprint item ids for every valid recipe whose products include itemID. It returns
    /// true once at least one such blueprint exists.
    /// </summary>
    public static bool ItemIsCrafted(int itemID, out List<int> receipeItemIDs)
    {
        bool crafted = false;
        receipeItemIDs = new List<int>();

        foreach (RecipeRecord recipe in masterRecipeList)
        {
            if (recipe.products.ContainsKey(itemID) && recipe.Validate())
            {
                int recipeItemID = GetRecipeItemID(recipe.id);
                if (recipeItemID > 0)
                {
                    crafted = true;
                    receipeItemIDs.Add(recipeItemID);
                }
            }
        }

        return crafted;
    }


    /// <summary>
    /// For each unlocked character, VerifyEquipStateMinusCraftList reports whether consuming the
    /// components for craftCount would disturb its equipment. When it would, the reported ids that
    /// resolve to items are collected along with the character. Returns true if any character is
    /// affected.
    /// </summary>
    public static bool CraftingWillConsumeEquippedItem(RecipeRecord recipe, int craftCount, out HashSet<StatItemJaltaria> unequippedItems, out HashSet<CharacterJaltaria> unequippedFromCharacters)
    {
        bool bConsumeItemForRecipe = false;
        unequippedItems = new HashSet<StatItemJaltaria>();
        unequippedFromCharacters = new HashSet<CharacterJaltaria>();

        foreach (CharacterJaltaria c in CharacterManager.Instance.characters.Values)
        {
            if (!c.IsUnlocked)
            {
                continue;
            }

            HashSet<int> ids = null;
            if (c.VerifyEquipStateMinusCraftList(recipe.components, craftCount, out ids) == false)
            {
                foreach (int id in ids)
                {
                    StatItemJaltaria item = InventoryManager.GetItemById(id);
                    if (item != null)
                    {
                        unequippedItems.Add(item);
                    }
                }

                unequippedFromCharacters.Add(c);
                bConsumeItemForRecipe = true;
            }
        }

        return bConsumeItemForRecipe;
    }

    /// <summary>
    /// Checks in order: NEW if the account flags the item, READY if the first resolvable
    /// blueprint's recipe can be crafted, INPROGRESS if that blueprint is held, and NONE otherwise.
    /// fastMode uses the direct check with int.MaxValue as the balance, so cost never blocks and
    /// nothing is sub-crafted.
    /// </summary>
    public static CraftabilityState GetItemCraftability(int itemID, bool fastMode = false)
    {
        if (AccountManager.Instance.ItemIsOLNew(itemID))
        {
            return CraftabilityState.NEW;
        }
        else
        {
            List<int> recipeItemIDs = null;
            if (ItemIsCrafted(itemID, out recipeItemIDs)) //there is a blueprint for it in the game, and that blueprint relates to a craftable item
            {
                //get the recipe
                foreach (int recipeItemID in recipeItemIDs)
                {
                    StatItemJaltaria recipeItem = InventoryManager.GetItemById(recipeItemID);
                    if (recipeItem != null)
                    {
                        string subRecipeID = recipeItem.LootItem.recipeID;
                        RecipeRecord subRecipe = GetRecipeByID(subRecipeID);
                        // After the first blueprint with a found recipe is judged, the break stops
                        // the scan even when the answer is NONE.
                        if (subRecipe != null)
                        {
                            bool canCraftIt = false;

                            if (fastMode)
                            {
                                canCraftIt = Crafter.CanCraftRecipe(subRecipe, AccountManager.Instance.Inventory, int.MaxValue, 1);
                            }
                            else
                            {
                                canCraftIt = Crafter.CanCraftRecipeRecursive(subRecipe, AccountManager.Instance.Inventory, 1);
                            }
                            
                            if (canCraftIt)
                            {
                                return CraftabilityState.READY;
                            }
                            else
                            {
                                if (AccountManager.Instance.GetInventoryQuantityByItemId(recipeItemID) > 0)
                                {
                                    return CraftabilityState.INPROGRESS;
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        return CraftabilityState.NONE;
    }

    /// <summary>
    /// Per-unit totals come from a single simulated craft, and they are then scaled linearly.
    /// Example: required holds one item at 2 per craft with 5 held; ret 0, 1 and 2 need 0, 2 and 4,
    /// all fine, but 3 needs 6 &gt; 5, so the result is 2.
    /// </summary>
    public static int GetMaxNumberCraftable(RecipeRecord recipe)
    {
        Dictionary<int, int> required = new Dictionary<int, int>();
        Stack<string> visited = new Stack<string>();

        // A component that stock and sub-recipes can't cover means none can be crafted.
        if (!CollectTotalComponentsRequiredToCraft(recipe, 1, ref required, visited))
        {
            return 0;
        }
        int recipeItemId = GetRecipeItemID(recipe.id);

        //Check for Deficits
        int ret = 0;
        for (ret = 0; ret < MAX_CRAFT_QTY; ++ret)
        {
            foreach (KeyValuePair<int, int> kv in required)
            {
                int itemId = kv.Key;
                int requiredQty = kv.Value * ret;
                int myQty = AccountManager.Instance.GetInventoryQuantityByItemId(itemId);

                if (myQty < requiredQty)
                {
                    int result = ret <= 0 ? 0 : ret - 1;						
                    return result;
                    
                }
            }
        }

        return ret;
        
    }

    /// <summary>
    /// Copies the last recipe's products and multiplies each quantity by lastCraftCount, so a
    /// product of 2 crafted 3 times gives 6. It depends on CraftRecipe having set
    /// lastCraftedRecipe, which starts as null.
    /// </summary>
    public static Dictionary<int, int> GetLastCraftedRecipeProductsWithCraftCount()
    {
        Dictionary<int, int> retVal = new Dictionary<int, int>(lastCraftedRecipe.products);

        foreach (int key in lastCraftedRecipe.products.Keys)
        {
            retVal[key] = retVal[key] * lastCraftCount;
        }

        return retVal;
    }
}
