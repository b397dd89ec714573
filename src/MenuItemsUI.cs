/*
 * Runs a store screen with two lists: the account's inventory, whose items can be sold, and the
 * store stock, filtered by the chosen category, whose items can be bought. Init hooks the lists,
 * categories, account-loaded callback and purchase event, then refreshes. Every later event goes
 * through UpdateDisplays, which rebuilds both lists from current data. Selecting an item opens a
 * yes/no box and stores the item in a field, and the confirm callback acts on that stored item.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuItemsUI : SwipeMenu
{
	public InventoryList inventoryList;
	public StoreList storeList;
	public StoreCategoryUI displayedCategory;	
	public StoreCategoryUI[] storeCategories;
	/// <summary>
	/// Item waiting for sell confirmation. It is held from the selection until the yes callback,
	/// and the next selection overwrites it.
	/// </summary>
	protected StatItemJaltaria sellingItem;
	protected StatItemJaltaria purchasingItem;

	public override void Init()
	{
		inventoryList.Init();
		storeList.Init();
		AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
		StoreManager.Instance.OnItemPurchased += OnItemPurchased;
		foreach(StoreCategoryUI category in storeCategories)
		{
			// Removing each handler before adding it stops handlers from stacking when Init runs
			// more than once.
			category.OnSelected -= OnStoreCategorySelected;
			category.OnSelected += OnStoreCategorySelected;
		}
		inventoryList.OnSelected -= OnInventoryItemSelected;
		inventoryList.OnSelected += OnInventoryItemSelected;
		storeList.OnSelected -= OnStoreItemSelected;
		storeList.OnSelected += OnStoreItemSelected;

		// UpdateDisplays reads displayedCategory, so a category must already be assigned when Init
		// runs.
		UpdateDisplays();
		base.Init();
	}

	void OnEnable()
	{
		Show();
	}

	public override void Show()
	{
		base.Show();
		UpdateDisplays();
	}

	protected override void OnDestroy()
	{
		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
		}
		if (StoreManager.Instance != null)
		{
			StoreManager.Instance.OnItemPurchased -= OnItemPurchased;
		}

		base.OnDestroy();
	}

	void OnAccountLoaded()
	{
		UpdateDisplays();
	}

	void OnItemPurchased(StatItemJaltaria item)
	{
		UpdateDisplays();
	}

	/// <summary>
	/// The inventory list gets EquipSlot.NONE and two false flags. The store list is filtered by
	/// the displayed category's loot and equipable types.
	/// </summary>
	void UpdateDisplays()
	{
		inventoryList.UpdateList(AccountManager.Instance.Inventory, EquipSlot.NONE, false, false);
		storeList.UpdateList(StoreManager.StoreItems, displayedCategory.lootItemType, displayedCategory.equipableType);
	}

	void OnStoreCategorySelected(StoreCategoryUI category)
	{	
		displayedCategory = category;
		UpdateDisplays();
	}
	
	void OnStoreItemSelected(ListItemBase listItem)
	{
		StatItemJaltaria storeItem = (listItem as StoreListItem).Item;
		// An item that can't be bought does nothing. Only a purchasable item opens the box, with
		// its charges and name filled into the message.
		if(StoreManager.Instance.CanPurchaseItem(storeItem, false))
		{
			purchasingItem = storeItem;
			MenuUIManager.Instance.ShowYesNoBox(
				LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_sure_purchase", string.Empty, new object[] { purchasingItem.charges.IntValue, purchasingItem.LootItem.name }),
				OnStoreItemPurchaseConfirm,
				OnStoreItemPurchaseCancel);
		}
	}

	void OnStoreItemPurchaseConfirm()
	{
		// Buys whatever purchasingItem holds when the box is answered.
		StoreManager.Instance.PurchaseItem(purchasingItem, false);
	}
	
	/// <summary>
	/// Cancelling keeps the stored item until a later selection replaces it.
	/// </summary>
	void OnStoreItemPurchaseCancel() {}
	
	void OnInventoryItemSelected(ListItemBase listItem)
	{
		StatItemJaltaria stackItem = (listItem as InventoryListItem).Item;
		// Sales are always one unit at a time. The message shows the item's name and its sell
		// price as text.
		if(StoreManager.Instance.CanSellItem(stackItem, 1))
		{
			sellingItem = stackItem;
			MenuUIManager.Instance.ShowYesNoBox(
				LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_sure_sell", string.Empty, new object[] { sellingItem.LootItem.name, sellingItem.sellPrice.IntValue.ToString() }),
				OnInventoryItemSellConfirm,
				OnInventoryItemSellCancel);
		}
	}

	void OnInventoryItemSellConfirm()
	{
		StoreManager.Instance.SellItem(sellingItem, 1);
	}

	void OnInventoryItemSellCancel() {}
}
