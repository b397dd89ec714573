/*
 * Loads loot chest definitions from CSV and sends open or buy requests for them to the server.
 * LootChestReader turns each data row into a LootChestRecord, and CreateLootChests stores the
 * result in the static master list that GetLootChestByName searches. OpenLootChest and
 * BuyLootChest share one in-flight flag, so a new request is ignored until
 * ReceiveOpenLootChestResults handles the reply or OnRelaunch resets the flag. The reply handler
 * reports the outcome through the two static delegates and, on success, loads the returned account
 * JSON.
 */
using UnityEngine;
using System.Collections.Generic;

/* Loot Chest Methods */
public class LootChestStatus
{
    public System.DateTime lastOpenedTime;
    public System.DateTime lastRestockTime;
    public int inStockCount;
    public bool lastOpenWasFirstTime;
}

public class LootChestRecord
{
    public string description;
    public string name;
    public string id;
    public string firstTimeLootTable;
    public string lootTable;
    public System.TimeSpan openDelay;
    public int restockCount;
    public System.TimeSpan restockDelay;
    public System.DateTime restockTime;
    public bool purchaseWithGameMoney;
    public int cost;
    public bool dailyChest;
    public int orderIndex;
}

public class LootChestReader : CsvReader
{
    /// <summary>
    /// Every data row needs all thirteen columns. Each field is indexed directly, so a shorter row
    /// throws and ends the whole parse.
    /// </summary>
    const int ID_COL = 0;
    const int NAME_COL = 1;
    const int DESC_COL = 2;
    const int FIRST_TIME_COL = 3;
    const int LOOT_TABLE_COL = 4;
    const int OPEN_DELAY_COL = 5;
    const int RESTOCK_COUNT_COL = 6;
    const int RESTOCK_DELAY_COL = 7;
    const int RESTOCK_TIME_COL = 8;
    const int CURRENCY_TYPE_COL = 9;
    const int COST_COL = 10;
	const int CHEST_TYPE_COL = 11;
    const int ORDER_INDEX_COL = 12;
    public LootChestReader(string fileAsText)
        : base(fileAsText)
    {
    }

    public List<LootChestRecord> Process()
    {
        int i = 0;

        List<LootChestRecord> lootChestRecords = new List<LootChestRecord>();

        while (!EOF)
        {
            string[] line = ReadRow();

            ++i;
            // The counter counts reads, not data rows, so the first two lines are skipped even
            // when they are blank.
            if (i == 1 || i == 2) // ignore description record and Header
            {
                continue;
            }

            if (line == null || line.Length < 1)
            {
                continue;
            }

            LootChestRecord lootChestRecord = new LootChestRecord();

            lootChestRecord.id = line[ID_COL];
            lootChestRecord.name = line[NAME_COL];
            lootChestRecord.description = line[DESC_COL];
            lootChestRecord.firstTimeLootTable = line[FIRST_TIME_COL];
            lootChestRecord.lootTable = line[LOOT_TABLE_COL];
            // Open and restock delays are whole minutes; for example, "90" becomes 1 h 30 min.
            // int.Parse throws on an empty or non-numeric cell.
            lootChestRecord.openDelay = new System.TimeSpan(0, int.Parse(line[OPEN_DELAY_COL]), 0);
            lootChestRecord.restockCount = int.Parse(line[RESTOCK_COUNT_COL]);
            lootChestRecord.restockDelay = new System.TimeSpan(0, int.Parse(line[RESTOCK_DELAY_COL]), 0);
            // True only when the currency cell is exactly "GAME"; any other text, including
            // different casing, gives false.
            lootChestRecord.purchaseWithGameMoney = line[CURRENCY_TYPE_COL] == "GAME";
            lootChestRecord.cost = int.Parse(line[COST_COL]);
            // A chest counts as daily only for the exact text "DAILY".
            lootChestRecord.dailyChest = line[CHEST_TYPE_COL] == "DAILY";
            lootChestRecord.orderIndex = int.Parse(line[ORDER_INDEX_COL]);
            lootChestRecords.Add(lootChestRecord);
        }

        return lootChestRecords;
    }
}

public delegate void OnLootChest();

public static class LootChest
{
    static public OnLootChest OnLootChestSuccess;
    static public OnLootChest OnLootChestFailure;

    /// <summary>
    /// Null until CreateLootChests runs; GetLootChestByName throws if it is called before that.
    /// </summary>
    static public List<LootChestRecord> masterLootChestList;

    static LootChest()
    {
    }

    static public void CreateLootChests(LootChestReader reader)
    {
        masterLootChestList = reader.Process();
    }

    /// <summary>
    /// Shared by open and buy requests to stop them overlapping. It is set after a request is sent
    /// and cleared when the reply arrives.
    /// </summary>
    static private bool openingChest = false;

    // A relaunch destroys the request whose reply would clear the flag.
    static public void OnRelaunch()
    {
        openingChest = false;
    }

    static public void ReceiveOpenLootChestResults(WWW request, float timer)
    {
        // Cleared before any outcome handling, so every reply, whether success or failure, lets
        // the next request through.
        openingChest = false;
        // Transport-level failure: listeners are told first, then the player sees a localized
        // message and an error analytic is logged.
        if (ClientRequests.DidRequestError(request, timer, "OpenLootChest"))
        {
            if (OnLootChestFailure != null)
            {
                OnLootChestFailure();
            }

            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_open_chest"), null);
            Analytics.LogAnalytic("Errors", "Type", "OpenLootChestFailed");

            return;
        }
        else
        {
            JSONObject json = new JSONObject(request.text);

            // A well-formed reply can still carry a server refusal. Its error code is used
            // directly as the localization key, with a fixed fallback text when no string exists.
            if (json.HasField("lootchesterrorcode"))
            {
                if (OnLootChestFailure != null)
                {
                    OnLootChestFailure();
                }

                string errorCode = JsonUtils.GetFieldStringFromJSON(json, "lootchesterrorcode", null);
                string msg = LocalizationManager.Instance.GetLocalizedString(errorCode, "ERROR TEXT NOT FOUND");

                MenuUIManager.Instance.ShowMsgBox(msg, null);
            }
            else
            {
                // Account state is loaded from the reply before the success delegate fires, so
                // listeners read the updated inventory.
                AccountManager.Instance.FromJSON(json);

                if (OnLootChestSuccess != null)
                {
                    OnLootChestSuccess();
                }
            }
        }
    }

    /// <summary>
    /// The request names the chest by its name, not its id, and is sent for the currently selected
    /// character. A call made while another request is pending does nothing.
    /// </summary>
    static public void OpenLootChest(LootChestRecord lootChest)
    {
        if (!openingChest)
        {
            ClientRequests.Instance.OpenLootChest(ReceiveOpenLootChestResults, lootChest.name, CharacterManager.Instance.SelectedCharacter.Meta.id);
            openingChest = true;
        }
    }

    /// <summary>
    /// Same flow as OpenLootChest but through the buy endpoint, sharing the same flag and reply
    /// handler.
    /// </summary>
    static public void BuyLootChest(LootChestRecord lootChest)
    {
        if (!openingChest)
        {
            ClientRequests.Instance.BuyLootChest(ReceiveOpenLootChestResults, lootChest.name, CharacterManager.Instance.SelectedCharacter.Meta.id);
            openingChest = true;
        }
    }

    /// <summary>
    /// Linear search that returns the first record with an exact name match, or null when none
    /// matches.
    /// </summary>
    static public LootChestRecord GetLootChestByName(string lootChestName)
    {
        foreach (LootChestRecord lootChestRecord in masterLootChestList)
        {
            if (lootChestRecord.name == lootChestName)
            {
                return lootChestRecord;
            }
        }

        return null;
    }
}
