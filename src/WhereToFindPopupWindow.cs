/*
 * Popup frame for the where-to-find view: it reads the same "WhereToFindItemID" scene variable,
 * then shows the item's name, the account's stock and a loot icon. The icon is created from
 * lootIconPrefab on the first update and reused by later updates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class WhereToFindPopupWindow : BaseWindow 
{
	public RectTransform iconFrame;
	public Text itemName;
	public Text stockText;
	public GameObject lootIconPrefab;
	
	protected StatItemJaltaria theItem;
	protected LootIcon lootIcon;
	
	protected int itemID = -1;

	/// <summary>
	/// sceneKey is not used; the item always comes from the current scene variable.
	/// </summary>
	protected void FetchData(string sceneKey)
	{
		string varVal = UIStateManager.Instance.GetCurrentSceneVar("WhereToFindItemID");

		if (int.TryParse(varVal, out itemID)) 
		{
			theItem = InventoryManager.GetItemById(itemID);
		}
	}


	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);
		
		if (theItem != null) {
			itemName.text = theItem.LootItem.name;

			int stock = AccountManager.Instance.GetInventoryQuantityByItemId(theItem.itemId);
			stockText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("in_stock", "In Stock: {0}", LocalizationManager.Instance.FormatNumber(stock));
			// Reuses the icon made by an earlier update, so repeated refreshes do not pile up icon
			// instances.
			if (lootIcon != null) {
				lootIcon.Init(theItem.LootItem == null ? null : theItem.LootItem, iconFrame, false);
			}
			else if (lootIconPrefab != null) {
				GameObject go = UnityEngine.Object.Instantiate(lootIconPrefab) as GameObject;
				lootIcon = go.GetComponent<LootIcon>();
				lootIcon.Init(theItem.LootItem == null ? null : theItem.LootItem, iconFrame, false);
			}
		}
			
		
		base.UpdateDisplay(sceneKey);
	}
}
