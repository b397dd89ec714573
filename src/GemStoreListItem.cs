using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// A list item for the gem store list. 
/// Sets the qty of gems correctly based on assigned purchasable item in store,
/// or sets it to -- if that item does not exist.
/// </summary>
public class GemStoreListItem : ListItemBase 
{
    /// <summary>
    /// The number of gems purchased by buying this purchase option.
    /// </summary>
    public Text gemQtyText;

    /// <summary>
    /// The price in dollars of the purchasable item.
    /// </summary>
    public Text gemCostText;

    /// <summary>
    /// The price in dollars of the purchasable item.
    /// </summary>
    public TextMeshProUGUI gemCostTMProText;

    // The iap id that this list item should correlate to
    protected int purchaseableItemID = -1;

    /// <summary>
    /// passed an in app purchase id, it displays the correct number of gems and the correct text for the buy button.
    /// </summary>
    /// <param name="iapItemID">A valid IAP ID</param>
    public void SetData(int iapItemID)
    {
        StatItemJaltaria item = InventoryManager.GetItemById(iapItemID);
        // An item without an InAppPurchaseItem shows "--" and resets the ID to -1, so its buy
        // button does nothing.
        InAppPurchaseItem iapItem = item.GetComponent<InAppPurchaseItem>();
        if ( iapItem != null)
        {
            gemQtyText.text = item.charges.IntValue.ToString();
            // TextMeshPro text takes precedence. The legacy Text is used only when no TMP label is
            // assigned.
            if (gemCostTMProText != null)
                gemCostTMProText.text = iapItem.Price;
            else if (gemCostText != null)
                gemCostText.text = iapItem.Price;
            
            purchaseableItemID = iapItemID;
        }
        else
        {
            gemQtyText.text = "--";
            if (gemCostTMProText != null)
                gemCostTMProText.text = "--";
            else if (gemCostText != null)
                gemCostText.text = "--";
            purchaseableItemID = -1;
        }
    }

    /// <summary>
    /// Handler for the button to purchase this item.
    /// </summary>
    public void HandleBuyClick()
    {
        // Only positive IDs start a purchase, so the -1 placeholder and 0 are ignored.
        if (purchaseableItemID > 0)
        {
            StoreManager.Instance.PurchaseItem(purchaseableItemID);
        }
    }
}
