using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Vendors: who they are comes from the vendor table, when they are open and what they sell from
/// the account's "vendors" state, which the server keeps. Stock is bought, fetched and refreshed
/// through the server. Lives across scenes.
/// </summary>
public class VendorManager : MonoBehaviour
{
	public const string VENDOR_TABLE_FILE = "VendorDb.json";

	/// <summary>
	/// One stock slot of a vendor. Its index in the inventory is the flag index the server marks
	/// when it is bought.
	/// </summary>
	public class VendorItem
	{
		public int itemId;
		public int count;
		public bool useGameMoney;
		public bool purchased;
	}

	public class VendorInstance
	{
		public string vendorID;
		public string nameKey;

		/// <summary>
		/// UTC. Open from openTime until closeTime; MinValue and MaxValue leave a side open.
		/// </summary>
		public DateTime openTime = DateTime.MinValue;
		public DateTime closeTime = DateTime.MaxValue;

		public List<VendorItem> inventory = new List<VendorItem>();

		public bool VendorAvailable()
		{
			DateTime now = AccountManager.Instance != null ? AccountManager.Instance.UTCNowWithOffset() : DateTime.UtcNow;
			return now >= openTime && now < closeTime;
		}

		/// <summary>
		/// The items still for sale with their counts; slots already bought and items the item
		/// table does not know are left out.
		/// </summary>
		public List<KeyValuePair<StatItemJaltaria, int>> GetVendorInventoryAsStatItemPairs()
		{
			List<KeyValuePair<StatItemJaltaria, int>> pairs = new List<KeyValuePair<StatItemJaltaria, int>>();
			foreach (VendorItem stock in inventory)
			{
				StatItemJaltaria item = InventoryManager.GetItemById(stock.itemId);
				if (!stock.purchased && item != null)
				{
					pairs.Add(new KeyValuePair<StatItemJaltaria, int>(item, stock.count));
				}
			}
			return pairs;
		}
	}

	public static VendorManager Instance { get; protected set; }

	protected static Dictionary<string, VendorInstance> vendors = new Dictionary<string, VendorInstance>();
	protected static List<string> vendorOrder = new List<string>();

	public static void Create()
	{
		if (Instance == null)
		{
			GameObject go = new GameObject("VendorManager");
			Instance = go.AddComponent<VendorManager>();
			DontDestroyOnLoad(go);
			LoadVendorDb();
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	public static void LoadVendorDb()
	{
		string vendorTable = StaticDataManager.LoadDataFile(VENDOR_TABLE_FILE);
		if (vendorTable != null)
		{
			LoadVendorDbFromString(vendorTable);
		}
		else
		{
			StaticDataManager.OnDataReady -= LoadVendorDbCallback;
			StaticDataManager.OnDataReady += LoadVendorDbCallback;
		}
	}

	public static void LoadVendorDbCallback()
	{
		StaticDataManager.OnDataReady -= LoadVendorDbCallback;

		string vendorTable = StaticDataManager.LoadDataFile(VENDOR_TABLE_FILE);
		if (vendorTable != null)
		{
			LoadVendorDbFromString(vendorTable);
		}
	}

	/// <summary>
	/// {"vendors":[{"id", "nameKey"}, ...]}; the table's order is the list order.
	/// </summary>
	public static void LoadVendorDbFromString(string vendorTable)
	{
		JSONObject root = new JSONObject(vendorTable, false);
		JSONObject list = root.GetField("vendors");
		if (list != null && list.type == JSONObject.Type.ARRAY)
		{
			foreach (JSONObject entry in list.list)
			{
				string id = JsonUtils.GetFieldStringFromJSON(entry, "id", null);
				if (string.IsNullOrEmpty(id))
				{
					continue;
				}
				VendorInstance vendor = GetOrAddVendor(id);
				vendor.nameKey = JsonUtils.GetFieldStringFromJSON(entry, "nameKey", null);
			}
		}
		StaticDataManager.SetDataLoadedFlag("VendorDb", true);
	}

	/// <summary>
	/// The account's "vendors": {"&lt;vendorID&gt;": {"openTime", "closeTime" (ISO UTC),
	/// "inventory": [{"itemId", "count", "useGameMoney", "purchased"}, ...]}}. Vendors the
	/// state leaves out are closed.
	/// </summary>
	public static void LoadVendorState(JSONObject vendorsJSON)
	{
		foreach (VendorInstance vendor in vendors.Values)
		{
			vendor.openTime = DateTime.MaxValue;
			vendor.inventory.Clear();
		}
		ReadVendorStates(vendorsJSON);
	}

	protected static void ReadVendorStates(JSONObject vendorsJSON)
	{
		if (vendorsJSON == null || vendorsJSON.type != JSONObject.Type.OBJECT)
		{
			return;
		}

		for (int i = 0; i < vendorsJSON.list.Count; i++)
		{
			JSONObject state = vendorsJSON.list[i];
			if (state == null || state.type != JSONObject.Type.OBJECT)
			{
				continue;
			}

			VendorInstance vendor = GetOrAddVendor(vendorsJSON.keys[i]);
			vendor.openTime = ReadTime(state, "openTime", DateTime.MinValue);
			vendor.closeTime = ReadTime(state, "closeTime", DateTime.MaxValue);
			vendor.inventory.Clear();

			JSONObject stockList = state.GetField("inventory");
			if (stockList != null && stockList.type == JSONObject.Type.ARRAY)
			{
				foreach (JSONObject stockJSON in stockList.list)
				{
					VendorItem stock = new VendorItem();
					stock.itemId = JsonUtils.GetFieldIntFromJSON(stockJSON, "itemId", 0);
					stock.count = JsonUtils.GetFieldIntFromJSON(stockJSON, "count", 1);
					JSONObject useGameMoney = stockJSON.GetField("useGameMoney");
					stock.useGameMoney = useGameMoney != null && useGameMoney.type == JSONObject.Type.BOOL && useGameMoney.b;
					JSONObject purchased = stockJSON.GetField("purchased");
					stock.purchased = purchased != null && purchased.type == JSONObject.Type.BOOL && purchased.b;
					vendor.inventory.Add(stock);
				}
			}
		}
	}

	protected static DateTime ReadTime(JSONObject json, string key, DateTime fallback)
	{
		string text = JsonUtils.GetFieldStringFromJSON(json, key, null);
		DateTime time;
		if (text != null && DateTime.TryParse(text, null, System.Globalization.DateTimeStyles.AssumeUniversal, out time))
		{
			return time.ToUniversalTime();
		}
		return fallback;
	}

	protected static VendorInstance GetOrAddVendor(string vendorID)
	{
		VendorInstance vendor;
		if (!vendors.TryGetValue(vendorID, out vendor))
		{
			vendor = new VendorInstance();
			vendor.vendorID = vendorID;
			vendor.openTime = DateTime.MaxValue;
			vendors[vendorID] = vendor;
			vendorOrder.Add(vendorID);
		}
		return vendor;
	}

	public static VendorInstance GetVendorById(string vendorID)
	{
		VendorInstance vendor = null;
		if (vendorID != null)
		{
			vendors.TryGetValue(vendorID, out vendor);
		}
		return vendor;
	}

	public static List<VendorInstance> GetVendorsAsList()
	{
		List<VendorInstance> list = new List<VendorInstance>();
		foreach (string id in vendorOrder)
		{
			list.Add(vendors[id]);
		}
		return list;
	}

	/// <summary>
	/// True when a vendor is open that has opened since the player last visited it.
	/// </summary>
	public bool NewVendorAvailable()
	{
		if (AccountManager.Instance == null)
		{
			return false;
		}

		foreach (VendorInstance vendor in vendors.Values)
		{
			if (vendor.VendorAvailable())
			{
				// Visit times are kept in local time.
				DateTime lastVisit = AccountManager.Instance.LastVisitToParticularVendor(vendor.vendorID);
				DateTime opened = vendor.openTime == DateTime.MinValue ? DateTime.MinValue : vendor.openTime.ToLocalTime();
				if (lastVisit < opened || lastVisit == DateTime.MinValue)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Raised when a GetVendorInventory reply has been read.
	/// </summary>
	public static event Action OnVendorInventoryReceived;

	/// <summary>
	/// Fetches one vendor's current state. The reply's "vendors" (the account's form, e.g. the
	/// whole account) updates only the vendors it names.
	/// </summary>
	public void RequestVendorInventory(string vendorID)
	{
		ClientRequests.Instance.GetVendorInventory(ReceiveVendorInventory, vendorID);
	}

	protected void ReceiveVendorInventory(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "GetVendorInventory"))
		{
			return;
		}
		ReadVendorStates(new JSONObject(request.text, false).GetField("vendors"));
		if (OnVendorInventoryReceived != null)
		{
			OnVendorInventoryReceived();
		}
	}

	/// <summary>
	/// Restocks a vendor; the reply is account JSON.
	/// </summary>
	public void RefreshVendor(string vendorID)
	{
		ClientRequests.Instance.RefreshVendor(vendorID, ReceiveAccountReply);
	}

	/// <summary>
	/// Buys stock slot flagIndex of the vendor; the reply is account JSON.
	/// </summary>
	public void PurchaseItemFromVendor(string vendorID, int flagIndex)
	{
		VendorInstance vendor = GetVendorById(vendorID);
		if (vendor == null || flagIndex < 0 || flagIndex >= vendor.inventory.Count)
		{
			return;
		}

		VendorItem stock = vendor.inventory[flagIndex];
		DateTime now = AccountManager.Instance.UTCNowWithOffset();
		ClientRequests.Instance.PurchaseItemFromVendor(vendorID, stock.itemId, flagIndex, now, stock.useGameMoney, PurchaseFromVendorCompleted, null);
	}

	protected void PurchaseFromVendorCompleted(int itemId, bool usedGameMoney, JSONObject reply)
	{
		if (AccountManager.Instance != null && reply != null)
		{
			AccountManager.Instance.FromJSON(reply);
		}
	}

	protected void ReceiveAccountReply(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "RefreshVendor"))
		{
			return;
		}
		AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
	}
}
