/*
 * Fills a panel that describes one item by id: its localized name, how many the account holds, an
 * icon and tooltip-style content built from the item's stats. It also opens the "WhereToFind"
 * window for that item. Init must run before OnWhereToFindClick, because the click passes along
 * the id that Init stored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemDescriptionPanelUI : MonoBehaviour
{
	public Text itemNameText;
	public Text stockCountText;
	public RectTransform iconFrame;
	public GameObject lootIconPrefab;
	protected LootIcon lootIcon;

	public ToolTipSettings itemToolTipSettings;
	public VerticalContentContainer contentContainer;
	
	/// <summary>
	/// Holds -1 until Init runs. Init sets it even when the id resolves to no item.
	/// </summary>
	protected int myItemID = -1;

	public void Init(int itemID) {
		LootItem item = LootItem.GetItemById(itemID);

		myItemID = itemID;

		if (item != null) {
			itemNameText.text = LocalizationManager.Instance.GetLocalizedString(item.nameKey, item.name);

			int stockCount = AccountManager.Instance.GetInventoryQuantityByItemId(itemID);
			stockCountText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("in_stock", "In Stock: {0}", LocalizationManager.Instance.FormatNumber(stockCount));

			// The icon is instantiated from the prefab on the first Init only. Later calls
			// re-initialise the same icon inside iconFrame.
			if (lootIcon != null) {
				lootIcon.Init(item == null ? null : item, iconFrame, false);
			}
			else if (lootIconPrefab != null) {
				GameObject iconObj = Instantiate(lootIconPrefab);
				lootIcon = iconObj.GetComponent<LootIcon>();
				lootIcon.Init(item == null ? null : item, iconFrame, false);
			}

			StatItemJaltaria statItem = InventoryManager.GetItemById(itemID);
			StatItemJaltaria craftedItem = ToolTipComponent.GetBlueprintCraftedItem(statItem);
			ToolTipManager.ApplyToolTipSettings(itemToolTipSettings, contentContainer, statItem, gameObject.GetComponent<RectTransform>());
		}
	}

	public void OnWhereToFindClick() {
		// The id goes in as a string scene variable before the window is pushed, so it is already
		// set when "WhereToFind" opens.
		UIStateManager.Instance.PushCurrentSceneVar("WhereToFindItemID", myItemID.ToString());
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "WhereToFind");
	}

}
