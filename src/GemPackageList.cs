using System.Collections.Generic;

/// <summary>
/// A list of all Purchasable items based on the Gem price point.
/// </summary>
public class GemPackageList : ListBase 
{
    /// <summary>
    /// All in app purchase items available based on their gem value. There will be a set amount in the array, but they may be empty.
    /// The items should be defined in an order corresponding to their gem value in the store.
    /// </summary>
    public GemStoreListItem[] gemListItems;

    /// <summary>
    /// For every gems with a valid in app purchase id passed to the list, display it correctly in the list view.
    /// </summary>
    /// <param name="gemPackageItemIDs">Valid in app purchase IDs. The order of them defined in these IDs will be the order displayed in the list.</param>
    public void UpdateList(List<int> gemPackageItemIDs)
    {
        if (gemPackageItemIDs != null)
        {
            // For each list item defined in the list declaration
            // we attempt to grab an ID in the passed in list, but only if that index exists.
            // We then set the data in that list item to show that item, and the rest just have no available option.
            for (int i = 0; i < gemListItems.Length && i < gemPackageItemIDs.Count; i++)
            {
                gemListItems[i].SetData(gemPackageItemIDs[i]);
            }
        }
    }
}
