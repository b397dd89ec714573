using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The item store: which items are sold (the store table), buying them with game or premium
/// money and selling inventory through the server. Items sold for real money go through
/// InAppPurchaseManager. Lives across scenes.
/// </summary>
public class StoreManager : MonoBehaviour
{
	public const string STORE_TABLE_FILE = "StoreDb.csv";

	const int ITEM_ID_COL = 0;
	const int PRODUCT_ID_COL = 1;

	public static StoreManager Instance { get; protected set; }

	/// <summary>
	/// Raised with the item once a purchase is confirmed by the server and the account updated.
	/// </summary>
	public event Action<StatItemJaltaria> OnItemPurchased;

	protected static List<int> storeItemIds = new List<int>();

	/// <summary>
	/// Real-money product id by item id, for the store rows that name one.
	/// </summary>
	protected static Dictionary<int, string> productIdsByItemId = new Dictionary<int, string>();

	/// <summary>
	/// The store's items the item table knows, in store table order.
	/// </summary>
	public static List<StatItemJaltaria> StoreItems
	{
		get
		{
			List<StatItemJaltaria> items = new List<StatItemJaltaria>();
			foreach (int itemId in storeItemIds)
			{
				StatItemJaltaria item = InventoryManager.GetItemById(itemId);
				if (item != null)
				{
					items.Add(item);
				}
			}
			return items;
		}
	}

	public static void Create()
	{
		if (Instance == null)
		{
			GameObject go = new GameObject("StoreManager");
			Instance = go.AddComponent<StoreManager>();
			DontDestroyOnLoad(go);
			InAppPurchaseManager.Create();
			LoadStoreDb();
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static void LoadStoreDb()
	{
		string storeTable = StaticDataManager.LoadDataFile(STORE_TABLE_FILE);
		if (storeTable != null)
		{
			LoadStoreDbFromString(storeTable);
		}
		else
		{
			StaticDataManager.OnDataReady -= LoadStoreDbCallback;
			StaticDataManager.OnDataReady += LoadStoreDbCallback;
		}
	}

	public static void LoadStoreDbCallback()
	{
		StaticDataManager.OnDataReady -= LoadStoreDbCallback;

		string storeTable = StaticDataManager.LoadDataFile(STORE_TABLE_FILE);
		if (storeTable != null)
		{
			LoadStoreDbFromString(storeTable);
		}
	}

	/// <summary>
	/// CSV "itemId,productId": one sold item per row, productId only for items sold for real money.
	/// Rows whose item id is not a number, such as the header, are skipped.
	/// </summary>
	public static void LoadStoreDbFromString(string storeTable)
	{
		storeItemIds.Clear();
		productIdsByItemId.Clear();

		CsvReader reader = new CsvReader(storeTable);
		while (!reader.EOF)
		{
			string[] line = reader.ReadRow();
			int itemId;
			if (line == null || !int.TryParse(line[ITEM_ID_COL], out itemId))
			{
				continue;
			}

			storeItemIds.Add(itemId);
			if (line.Length > PRODUCT_ID_COL && line[PRODUCT_ID_COL].Trim().Length > 0)
			{
				productIdsByItemId[itemId] = line[PRODUCT_ID_COL].Trim();
			}
		}

		if (InAppPurchaseManager.Instance != null)
		{
			InAppPurchaseManager.Instance.RequestProducts(productIdsByItemId);
		}

		StaticDataManager.SetDataLoadedFlag("StoreDb", true);
	}

	/// <summary>
	/// Real-money items start the in-app purchase (none while the billing service has not reported
	/// the product); any other item is bought as PurchaseItem(item) does.
	/// </summary>
	public void PurchaseItem(int itemId)
	{
		StatItemJaltaria item = InventoryManager.GetItemById(itemId);
		if (item == null)
		{
			return;
		}

		InAppPurchaseItem iapItem = item.GetComponent<InAppPurchaseItem>();
		if (iapItem != null)
		{
			InAppPurchaseManager.Instance.PurchaseProduct(iapItem);
		}
		else if (!productIdsByItemId.ContainsKey(itemId))
		{
			PurchaseItem(item);
		}
	}

	/// <summary>
	/// Pays with game money when the item has a game-money price, otherwise with premium money.
	/// </summary>
	public void PurchaseItem(StatItemJaltaria item)
	{
		PurchaseItem(item, UsesGameMoney(item));
	}

	public void PurchaseItem(StatItemJaltaria item, bool purchaseWithGameMoney)
	{
		if (item == null)
		{
			return;
		}
		ClientRequests.Instance.PurchaseItem(item.itemId, purchaseWithGameMoney, PurchaseCompleted, PurchaseFailed);
	}

	public bool CanPurchaseItem(StatItemJaltaria item)
	{
		return CanPurchaseItem(item, UsesGameMoney(item));
	}

	/// <summary>
	/// True when the item has a price in that money and the account can pay it.
	/// </summary>
	public bool CanPurchaseItem(StatItemJaltaria item, bool purchaseWithGameMoney)
	{
		if (item == null || AccountManager.Instance == null)
		{
			return false;
		}

		if (purchaseWithGameMoney)
		{
			int price = item.gamePrice.IntValue;
			return price > 0 && AccountManager.Instance.GameMoney >= price;
		}
		else
		{
			int price = item.premiumPrice.IntValue;
			return price > 0 && AccountManager.Instance.PremiumMoney >= price;
		}
	}

	/// <summary>
	/// True for a sellable item of which the account holds at least count (count positive).
	/// </summary>
	public bool CanSellItem(StatItemJaltaria item, int count)
	{
		if (item == null || count <= 0 || AccountManager.Instance == null || !item.sellable)
		{
			return false;
		}
		return AccountManager.Instance.GetInventoryQuantityByItemId(item.itemId) >= count;
	}

	public void SellItem(StatItemJaltaria item, int count)
	{
		if (item == null)
		{
			return;
		}
		ClientRequests.Instance.SellItem(item.itemId, count, SellItemCompleted);
	}

	/// <summary>
	/// Called by InAppPurchaseManager once the server confirmed a real-money purchase.
	/// </summary>
	public void InAppPurchaseCompleted(int itemId)
	{
		RaiseItemPurchased(itemId);
	}

	protected static bool UsesGameMoney(StatItemJaltaria item)
	{
		return item != null && item.gamePrice.IntValue > 0;
	}

	/// <summary>
	/// The reply is account JSON.
	/// </summary>
	protected void PurchaseCompleted(int itemId, bool usedGameMoney, JSONObject reply)
	{
		if (AccountManager.Instance != null && reply != null)
		{
			AccountManager.Instance.FromJSON(reply);
		}
		RaiseItemPurchased(itemId);
	}

	/// <summary>
	/// ClientRequests has already told the player.
	/// </summary>
	protected void PurchaseFailed(int itemId, bool usedGameMoney, JSONObject reply)
	{
		Debug.LogWarning("Purchase of item " + itemId + " failed.");
	}

	/// <summary>
	/// The reply is account JSON.
	/// </summary>
	protected void SellItemCompleted(int itemId, int count, JSONObject reply)
	{
		if (AccountManager.Instance != null && reply != null)
		{
			AccountManager.Instance.FromJSON(reply);
		}
	}

	protected void RaiseItemPurchased(int itemId)
	{
		StatItemJaltaria item = InventoryManager.GetItemById(itemId);
		if (item != null && OnItemPurchased != null)
		{
			OnItemPurchased(item);
		}
	}
}
