using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Billing;

/// <summary>
/// Real-money purchases. The billing service supplies product details and takes the payment; a
/// paid purchase is then confirmed with the game server (ConfirmIAP, or ReceiptVerify on iOS),
/// which credits the account. Every paid transaction is saved to a file so a bug report can carry
/// it. Lives across scenes.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour
{
	public const string TRANSACTIONS_FILE = "JALTARIATransactions.txt";

	public static InAppPurchaseManager Instance { get; protected set; }

	/// <summary>
	/// Item id by product id, from the store table.
	/// </summary>
	protected Dictionary<string, int> itemIdsByProductId = new Dictionary<string, int>();

	protected Dictionary<string, BillingProduct> productsById = new Dictionary<string, BillingProduct>();

	/// <summary>
	/// One JSON text per transaction: product, transaction, receipt, time and whether the server
	/// confirmed it.
	/// </summary>
	protected List<string> savedTransactions = new List<string>();

	public static void Create()
	{
		if (Instance == null)
		{
			GameObject go = new GameObject("InAppPurchaseManager");
			Instance = go.AddComponent<InAppPurchaseManager>();
			DontDestroyOnLoad(go);
			Instance.LoadSavedTransactions();
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			StaticDataManager.OnDataLoaded -= AttachProductsToItems;
		}
	}

	/// <summary>
	/// Asks the billing service for the details of these products; the items of the products it
	/// knows get an InAppPurchaseItem once the item table is loaded.
	/// </summary>
	public void RequestProducts(Dictionary<int, string> productIdsByItemId)
	{
		itemIdsByProductId.Clear();
		foreach (KeyValuePair<int, string> kv in productIdsByItemId)
		{
			itemIdsByProductId[kv.Value] = kv.Key;
		}

		string[] productIds = new string[itemIdsByProductId.Count];
		itemIdsByProductId.Keys.CopyTo(productIds, 0);
		BillingService.QueryProducts(productIds, OnProductsReceived);
	}

	protected void OnProductsReceived(List<BillingProduct> products)
	{
		productsById.Clear();
		foreach (BillingProduct product in products)
		{
			if (product != null && product.productId != null && itemIdsByProductId.ContainsKey(product.productId))
			{
				productsById[product.productId] = product;
			}
		}

		StaticDataManager.OnDataLoaded -= AttachProductsToItems;
		StaticDataManager.OnDataLoaded += AttachProductsToItems;
		AttachProductsToItems();
	}

	protected void AttachProductsToItems()
	{
		if (!StaticDataManager.IsDataLoaded("InventoryDb"))
		{
			return;
		}
		StaticDataManager.OnDataLoaded -= AttachProductsToItems;

		foreach (BillingProduct product in productsById.Values)
		{
			StatItemJaltaria item = InventoryManager.GetItemById(itemIdsByProductId[product.productId]);
			if (item == null)
			{
				continue;
			}

			InAppPurchaseItem iapItem = item.GetComponent<InAppPurchaseItem>();
			if (iapItem == null)
			{
				iapItem = item.gameObject.AddComponent<InAppPurchaseItem>();
			}
			iapItem.productId = product.productId;
			iapItem.Price = product.price;
			iapItem.PriceNum = product.priceNum;
			iapItem.CurrencyCode = product.currencyCode;
		}
	}

	/// <summary>
	/// Returns null for a product the billing service did not report.
	/// </summary>
	public InAppPurchaseItem GetInAppPurchaseItem(string productId)
	{
		int itemId;
		if (productId == null || !productsById.ContainsKey(productId) || !itemIdsByProductId.TryGetValue(productId, out itemId))
		{
			return null;
		}

		StatItemJaltaria item = InventoryManager.GetItemById(itemId);
		return item != null ? item.GetComponent<InAppPurchaseItem>() : null;
	}

	public void PurchaseProduct(InAppPurchaseItem iapItem)
	{
		if (iapItem == null)
		{
			return;
		}
		BillingService.Purchase(iapItem.productId, OnBillingPurchaseSucceeded, OnBillingPurchaseFailed);
	}

	/// <summary>
	/// The billing service took the payment: the transaction is saved, then the server is asked
	/// to confirm it and credit the account.
	/// </summary>
	public void OnBillingPurchaseSucceeded(string productId, string transactionId, string receipt)
	{
		SaveTransaction(productId, transactionId, receipt, false);

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			ClientRequests.Instance.SendAppleReceipt(Encoding.UTF8.GetBytes(receipt ?? string.Empty), delegate(WWW request, float timer) {
				OnAppleReceiptVerified(productId, transactionId, receipt, request, timer);
			});
		}
		else
		{
			ClientRequests.Instance.ConfirmInAppPurchase(productId, transactionId, receipt, OnPurchaseConfirmed);
		}
	}

	protected void OnBillingPurchaseFailed(string reason)
	{
		Debug.Log("In-app purchase not completed: " + reason);
	}

	protected void OnAppleReceiptVerified(string productId, string transactionId, string receipt, WWW request, float timer)
	{
		bool isError = ClientRequests.DidRequestError(request, timer, "SendAppleReceipt");
		OnPurchaseConfirmed(productId, transactionId, receipt, isError ? null : new JSONObject(request.text, false), isError);
	}

	/// <summary>
	/// A confirmed purchase updates the account from the reply (account JSON) and tells the store;
	/// an unconfirmed one stays saved as unconfirmed.
	/// </summary>
	protected void OnPurchaseConfirmed(string productId, string transactionId, string receipt, JSONObject reply, bool isError)
	{
		if (isError)
		{
			return;
		}

		SaveTransaction(productId, transactionId, receipt, true);
		BillingService.FinishTransaction(transactionId);

		if (AccountManager.Instance != null && reply != null)
		{
			AccountManager.Instance.FromJSON(reply);
		}

		int itemId;
		if (StoreManager.Instance != null && itemIdsByProductId.TryGetValue(productId, out itemId))
		{
			StoreManager.Instance.InAppPurchaseCompleted(itemId);
		}
	}

	public int GetSavedTransactionsCount()
	{
		return savedTransactions.Count;
	}

	/// <summary>
	/// The saved transactions, one per line, as Base64 of their UTF-8 text (the form the bug
	/// report sends its log in).
	/// </summary>
	public string GetSavedTransactionsListZippedStream()
	{
		StringBuilder text = new StringBuilder();
		foreach (string transaction in savedTransactions)
		{
			text.Append(transaction).Append("\r\n");
		}
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString()));
	}

	protected string GetTransactionsFileName()
	{
		return Application.persistentDataPath + "/" + TRANSACTIONS_FILE;
	}

	protected void LoadSavedTransactions()
	{
		savedTransactions.Clear();
		string fileName = GetTransactionsFileName();
		if (File.Exists(fileName))
		{
			foreach (string line in File.ReadAllLines(fileName))
			{
				if (line.Length > 0)
				{
					savedTransactions.Add(line);
				}
			}
		}
	}

	/// <summary>
	/// A transaction already saved is replaced, so confirming it updates its entry.
	/// </summary>
	protected void SaveTransaction(string productId, string transactionId, string receipt, bool confirmed)
	{
		JSONObject transaction = new JSONObject(JSONObject.Type.OBJECT);
		transaction.AddField("product", productId ?? string.Empty);
		transaction.AddField("transaction", transactionId ?? string.Empty);
		transaction.AddField("receipt", receipt ?? string.Empty);
		transaction.AddField("time", DateTime.UtcNow.ToString("o"));
		transaction.AddField("confirmed", confirmed);

		for (int i = savedTransactions.Count - 1; i >= 0; i--)
		{
			JSONObject saved = new JSONObject(savedTransactions[i], false);
			if (JsonUtils.GetFieldStringFromJSON(saved, "transaction", null) == (transactionId ?? string.Empty))
			{
				savedTransactions.RemoveAt(i);
			}
		}
		savedTransactions.Add(transaction.ToString());

		try
		{
			File.WriteAllLines(GetTransactionsFileName(), savedTransactions.ToArray());
		}
		catch (IOException e)
		{
			Debug.LogError("Could not save transactions: " + e.Message);
		}
	}
}
