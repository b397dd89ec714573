using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps one StatItemJaltaria per item of the item table, each on its own child object, so every
/// item id resolves to the same object everywhere (inventories key their counts by it). Lives
/// across scenes and hosts the item resource loads.
/// </summary>
public class InventoryManager : MonoBehaviour
{
	public const string ITEM_TABLE_FILE = "InventoryDb.csv";
	public const string ITEM_STATS_FILE = "InventoryStatsDb.json";

	public static InventoryManager Instance { get; protected set; }

	protected static Dictionary<int, StatItemJaltaria> itemsById = new Dictionary<int, StatItemJaltaria>();

	/// <summary>
	/// Every known item, in table order. Empty until the item table is loaded.
	/// </summary>
	public static List<StatItemJaltaria> InventoryItems = new List<StatItemJaltaria>();

	public static void Create()
	{
		if (Instance == null)
		{
			GameObject go = new GameObject("InventoryManager");
			Instance = go.AddComponent<InventoryManager>();
			DontDestroyOnLoad(go);
			LoadItemDb();
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			itemsById.Clear();
			InventoryItems.Clear();
		}
	}

	/// <summary>
	/// Returns null for an unknown id, and for every id until the item table is loaded.
	/// </summary>
	public static StatItemJaltaria GetItemById(int id)
	{
		StatItemJaltaria item = null;
		itemsById.TryGetValue(id, out item);
		return item;
	}

	private static void LoadItemDb()
	{
		string itemTable = StaticDataManager.LoadDataFile(ITEM_TABLE_FILE);
		if (itemTable != null)
		{
			LoadItemDbFromString(itemTable, StaticDataManager.LoadDataFile(ITEM_STATS_FILE));
		}
		else
		{
			StaticDataManager.OnDataReady -= LoadItemDbCallback;
			StaticDataManager.OnDataReady += LoadItemDbCallback;
		}
	}

	private static void LoadItemDbCallback()
	{
		StaticDataManager.OnDataReady -= LoadItemDbCallback;

		string itemTable = StaticDataManager.LoadDataFile(ITEM_TABLE_FILE);
		if (itemTable != null)
		{
			LoadItemDbFromString(itemTable, StaticDataManager.LoadDataFile(ITEM_STATS_FILE));
		}
	}

	/// <summary>
	/// Reads the item table (ItemReader CSV) into LootItem's registry, then builds a stat item for
	/// each loot item in the registry. The optional stats text is a JSON object keyed by item id whose values are
	/// read by StatBase.FromJSON ("stats" and the non-stat fields); items it does not name keep
	/// zero stats.
	/// </summary>
	private static void LoadItemDbFromString(string itemTable, string itemStats)
	{
		new ItemReader(itemTable).Process(typeof(StatItemJaltaria).Name);

		JSONObject statsRoot = null;
		if (!string.IsNullOrEmpty(itemStats))
		{
			statsRoot = new JSONObject(itemStats, false);
		}

		foreach (StatItemJaltaria old in InventoryItems)
		{
			if (old != null)
			{
				Destroy(old.gameObject);
			}
		}
		itemsById.Clear();
		InventoryItems.Clear();

		foreach (LootItem lootItem in LootItem.masterItemDict.Values)
		{
			GameObject itemObject = new GameObject(lootItem.__name__);
			if (Instance != null)
			{
				itemObject.transform.parent = Instance.transform;
			}
			StatItemJaltaria item = itemObject.AddComponent<StatItemJaltaria>();
			item.itemId = lootItem.id;
			item.LootItem = lootItem;

			JSONObject itemJSON = statsRoot != null ? statsRoot.GetField(lootItem.id.ToString()) : null;
			if (itemJSON != null && itemJSON.type == JSONObject.Type.OBJECT)
			{
				item.FromJSON(itemJSON);
				// The table's id wins over an "itemId" field in the stats.
				item.itemId = lootItem.id;
			}

			itemsById[lootItem.id] = item;
			InventoryItems.Add(item);
		}

		if (statsRoot != null)
		{
			StaticDataManager.SetDataLoadedFlag("InventoryStatsDb", true);
		}
		StaticDataManager.SetDataLoadedFlag("InventoryDb", true);
	}
}
