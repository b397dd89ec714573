/*
 * Builds a list of every source of the item whose ID is stored in the scene variable
 * "WhereToFindItemID". Each UpdateDisplay empties the layout, resolves the item, then runs the
 * source queries in a fixed order, so vendors, bots, campaign levels, daily challenges, endless
 * events, relays, crafting, loot chests, leaderboards and the nemesis entry appear top to bottom
 * in that order. Every query first collects matches and then, only when it found any, adds one
 * header prefab followed by its entries. Init makes sure the event, relay and leaderboard reward
 * data are loaded before any query reads them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhereToFindItemWidget : BaseWidget 
{
	public GameObject headerPrefab;
	public GameObject vendorPrefab;
	public GameObject craftedPrefab;
	public GameObject botPrefab;
	public GameObject campaignPrefab;
	public GameObject dailyChallengePrefab;
	public GameObject endlessPrefab;
	public GameObject relayPrefab;
	public GameObject dailySignInPrefab;
	public GameObject leaderboardPrefab;
	public GameObject chestPrefab;
	public GameObject nemesisSourcePrefab;
	public RectTransform layoutParent;
	
	/// <summary>
	/// Item resolved from itemID in UpdateDisplay; the queries run only when it is non-null, but
	/// they match on itemID itself.
	/// </summary>
	protected StatItemJaltaria theItem;
	public string vendorHeaderKey = string.Empty;
	public string craftedHeaderKey = string.Empty;
	public string botHeaderKey = string.Empty;
	public string campaignHeaderKey = string.Empty;
	public string dailyChallengeHeaderKey = string.Empty;
	public string endlessHeaderKey = string.Empty;
	public string relayHeaderKey = string.Empty;
	public string dailySignInHeaderKey = string.Empty;
	public string leaderboardHeaderKey = string.Empty;
	public string chestHeaderKey = string.Empty;
	public string nemesisSourceKey = string.Empty;
	/// <summary>
	/// Item ID that triggers the nemesis section; compared directly with itemID in
	/// GetNemesisSource.
	/// </summary>
	public int NemesisDiskID = 70007;

	
	protected int itemID = -1;

	/// <summary>
	/// Loads each data set only when its loaded flag is missing, so repeated Init calls do not
	/// reload it; this must happen before base.Init because GetCampaign, the event queries,
	/// GetRelay and GetLeaderboardRewards read that data.
	/// </summary>
	public override void Init(BaseWindow win, string sKey)
	{
		if (!StaticDataManager.IsDataLoaded("EventDb"))
		{
			EventManager.LoadEventData();
		}
		if (!StaticDataManager.IsDataLoaded("relayDb"))
		{
			RelayManager.LoadRelayData();
		}
		if (!StaticDataManager.IsDataLoaded("JALTARIALeaderboardRewardsDB"))
		{
			LeaderboardManager.LoadLeaderboardRewardData();
		}
				
		base.Init(win, sKey);
	}

	public override void UpdateDisplay(Dictionary<string, string> uiState)
	{
		// Empties the old list first, so each refresh rebuilds from scratch and never appends to
		// earlier entries.
		Clear();

		string varVal = UIStateManager.Instance.GetCurrentSceneVar("WhereToFindItemID");

		// itemID is the field the source queries compare against, so it is written here by
		// TryParse before any of them runs.
		if (int.TryParse(varVal, out itemID)) 
		{
			theItem = InventoryManager.GetItemById(itemID);
		}

		if (theItem != null) 
		{
			GetVendors();
			GetBots();
			GetCampaign();
			GetDailyChallenges();
			GetEndless();
			GetRelay();
			GetCrafting();
			GetLootChests();
			GetLeaderboardRewards();
			GetNemesisSource();
		}
		
		base.UpdateDisplay(uiState);
	}

	/// <summary>
	/// Removes every previously spawned header and entry from layoutParent.
	/// </summary>
	private void Clear()
	{
		// Destroy child instances
		for (int i = layoutParent.transform.childCount - 1; i >= 0; i--) 
		{
			GameObject.DestroyImmediate(layoutParent.transform.GetChild(i).gameObject);
		}
	}

	private void AddHeader(string key)
	{
		HeaderSourceUI header = AddListEntry(headerPrefab).GetComponent<HeaderSourceUI>();
		header.Init(key);
	}

	/// <summary>
	/// Instantiates a prefab under layoutParent; worldPositionStays is false so the entry takes the
	/// layout's local space instead of keeping the prefab's world position.
	/// </summary>
	private GameObject AddListEntry(GameObject prefab)
	{
		GameObject listEntryGO = null;

		listEntryGO = GameObject.Instantiate(prefab) as GameObject;
		listEntryGO.transform.SetParent(layoutParent.transform, false);	

		return listEntryGO;
	}

	/// <summary>
	/// Lists each vendor reported as available whose inventory has an entry for itemID.
	/// </summary>
	private void GetVendors()
	{
		List<VendorManager.VendorInstance> vendorsToShow = new List<VendorManager.VendorInstance>();

		List<VendorManager.VendorInstance> vendors = VendorManager.GetVendorsAsList();

		foreach (VendorManager.VendorInstance vendor in vendors) 
		{
			if (vendor.VendorAvailable()) 
			{
				var vendInventory = vendor.GetVendorInventoryAsStatItemPairs();
				foreach (var item in vendInventory) 
				{
					if (item.Key.itemId == itemID) 
					{
						vendorsToShow.Add(vendor);
						// One matching entry is enough, so the vendor is added once and its
						// remaining inventory is not scanned.
						break;
					}
				}
			}
		}

		if (vendorsToShow.Count > 0) 
		{
			AddHeader(vendorHeaderKey);
		}

		foreach (VendorManager.VendorInstance vendor in vendorsToShow) {

			VendorSourceUI vendorUI = AddListEntry(vendorPrefab).GetComponent<VendorSourceUI>();
			vendorUI.Init(vendor);

		}

	}
	
	private void GetCrafting()
	{
		List<int> itemIds = new List<int>();

		if (Crafter.ItemIsCrafted(itemID, out itemIds)) 
		{
			AddHeader(craftedHeaderKey);

			foreach (int item in itemIds) 
			{
				CraftingSourceUI craftSourceUI = AddListEntry(craftedPrefab).GetComponent<CraftingSourceUI>();
				craftSourceUI.Init(InventoryManager.GetItemById(item));
			}
		}
	}

	/// <summary>
	/// Gathers the bots of the drop levels whose loot table drops the item and shows them all in a
	/// single BotSourceUI entry.
	/// </summary>
	private void GetBots()
    {
		Dictionary<string, int> botKeyDict = new Dictionary<string, int>();

		List<LevelLoader.LevelDropEntry> levelsWhereItemCanDrop = LevelLoader.GetLevelsWhereItemDrops(itemID, true);
		foreach (LevelLoader.LevelDropEntry lde in levelsWhereItemCanDrop) {
			foreach (string bot in lde.levelDetails.botStats.Keys) {
				BotMetaData.BotMetaDataEntry bmde = BotDatabase.botMetaData.GetEntry(bot);
				LootTable lootTable;
				LootTable.masterLootTableDictById.TryGetValue(LootTable.GetLootTableIdByName(bmde.lootTable), out lootTable);
				if(lootTable != null && lootTable.DoesDropItem(itemID) && !botKeyDict.ContainsKey(bot)) {
					// The dictionary is used as a set of bot keys; the value 1 is never read, and
					// the ContainsKey check keeps a bot seen in several levels from being counted
					// twice.
					botKeyDict[bot] = 1;
				}
			}
		}

		if (botKeyDict.Count > 0)
		{
			AddHeader(botHeaderKey);
			BotSourceUI botUI = AddListEntry(botPrefab).GetComponent<BotSourceUI>();
			botUI.Init(botKeyDict);
		}
    }

	/// <summary>
	/// Lists replayable drop levels after removing daily, endless, relay and event-tied ones, since
	/// those are shown by their own sections.
	/// </summary>
	private void GetCampaign()
	{
		List<LevelDetails> levelsToList = new List<LevelDetails>();
		List<LevelLoader.LevelDropEntry> levelsWhereItemCanDrop = LevelLoader.GetLevelsWhereItemDrops(itemID, false);

		foreach (LevelLoader.LevelDropEntry lde in levelsWhereItemCanDrop) {
			// Exclude daily, endless and non-replayable levels
			if (lde.levelDetails.isDailyMission || lde.levelDetails.isEndless || !lde.levelDetails.replayable) {
				continue;
			}

			// Exclude event levels
			EventManager.DisplayEvent evt = EventManager.GetEventForLevelkey(lde.levelDetails.key, false);
			if (evt != null && (evt.eventType == EventManager.EventMode.RELAY ||
				evt.eventType == EventManager.EventMode.ENDLESS ||
				evt.eventType == EventManager.EventMode.CAMPAIGN_MAP)) {
				continue;
			}

			// Exclude relay levels
			RelayManager.RelayInstance relay = RelayManager.GetRelayForLevelKey(lde.levelDetails.key);
			if (relay != null) {
				continue;
			}

			levelsToList.Add(lde.levelDetails);
		}

		if (levelsToList.Count > 0)
		{
			AddHeader (campaignHeaderKey);
		}
		
		foreach (LevelDetails level in levelsToList) {
			CampaignSourceUI campUI = AddListEntry(campaignPrefab).GetComponent<CampaignSourceUI>();
			campUI.Init(level);

		}
	}
	
	/// <summary>
	/// Returns true when any loot result in the map is key loot for itemID and that ID resolves to
	/// an inventory item; null input gives false.
	/// </summary>
	private bool CheckLevelLootStats(Dictionary<int, LootTable.LootResultStats> lrsD)
	{
		float denom = 0.0f;
		bool eventHasItem = false;

		if (lrsD != null) {
			foreach (LootTable.LootResultStats lrs in lrsD.Values) {
				StatItemJaltaria statItem = InventoryManager.GetItemById(lrs.itemId);
				if(statItem != null && lrs.isKeyLoot && lrs.itemId == itemID) {
					denom = Mathf.Max(denom, 1.0f - lrs.chanceOfNot);
					eventHasItem = true;
				}
			}
		}
		return eventHasItem;
	}
	
	/// <summary>
	/// Finds events of the given mode whose max-difficulty level yields the item, with one evtInfo
	/// per matching loot setup. Arduousness 0 means the level's own lootTubeStats; arduousness
	/// entries are numbered from 1, so a match in the second selectable entry is stored as 2.
	/// </summary>
	private List<evtInfo> GetEventInfoWithDifficulty(EventManager.EventMode mode)
	{
		List<evtInfo> retval = new List<evtInfo>();
		foreach (EventManager.DisplayEvent displayFlagEvt in EventManager.displayEventList) {
			if (displayFlagEvt.eventType == mode) {
				LevelDetails evtLevel = LevelLoader.GetLevelDetailsByKey(displayFlagEvt.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
				if(evtLevel != null) {
					if(evtLevel.lootTubeStats != null && CheckLevelLootStats(evtLevel.lootTubeStats)) {
						retval.Add(new evtInfo(displayFlagEvt.name, displayFlagEvt.levelKey, 0));
					}

                    int ardousness = 1;
					// The counter advances for every entry, matching or not, so the stored number
					// always follows the entry's position in the list.
					foreach (LevelDetails.ArduousnessEntry ae in evtLevel.selectableArduousnessEntries) {
						if (ae.overrideLootTubeStats != null && CheckLevelLootStats(ae.overrideLootTubeStats)) {
							retval.Add(new evtInfo(displayFlagEvt.name, displayFlagEvt.levelKey, ardousness));
						}
						++ardousness;
					}
				}
			}
		}
		return retval;
	}	
	private void GetDailyChallenges()
	{

		List<evtInfo> evts = GetEventInfoWithDifficulty(EventManager.EventMode.CAMPAIGN_MAP);

		if (evts.Count > 0) {
			AddHeader(dailyChallengeHeaderKey);
		}

		foreach (evtInfo ei in evts) {
			DailyChallengeSourceUI certUI = AddListEntry(dailyChallengePrefab).GetComponent<DailyChallengeSourceUI>();
			certUI.Init(EventManager.GetEventByName(ei.eventName, false),LevelLoader.GetLevelDetailsByKey(ei.levelKey, AccountManager.LevelDifficulty.MAX_DIFF),ei.ardousness);
		}
	}
	
	/// <summary>
	/// Same as GetDailyChallenges but for ENDLESS events and the endless prefab and header.
	/// </summary>
	private void GetEndless()
	{

		List<evtInfo> evts = GetEventInfoWithDifficulty(EventManager.EventMode.ENDLESS);

		if (evts.Count > 0) {
			AddHeader(endlessHeaderKey);
		}

		foreach (evtInfo ei in evts) {
			EndlessSourceUI certUI = AddListEntry(endlessPrefab).GetComponent<EndlessSourceUI>();
			certUI.Init(EventManager.GetEventByName(ei.eventName, false),LevelLoader.GetLevelDetailsByKey(ei.levelKey, AccountManager.LevelDifficulty.MAX_DIFF),ei.ardousness);
		}
	}
	
	/// <summary>
	/// Scans every relay leg by leg with the same base and arduousness checks as
	/// GetEventInfoWithDifficulty, and also records the leg index.
	/// </summary>
	private void GetRelay()
	{

		List<evtInfo> evts = new List<evtInfo>();

		foreach (RelayManager.RelayInstance relay in RelayManager.relayList) {
			int leg = 0;
			foreach (string lck in relay.levelKeys) {
				LevelDetails evtLevel = LevelLoader.GetLevelDetailsByKey(lck, AccountManager.LevelDifficulty.MAX_DIFF);
				if (evtLevel != null) {
					if (evtLevel.lootTubeStats != null && CheckLevelLootStats(evtLevel.lootTubeStats)) {
						evts.Add(new evtInfo(relay.nameKey, lck, 0, leg));
					}

					int ardousness = 1;
					foreach (LevelDetails.ArduousnessEntry ae in evtLevel.selectableArduousnessEntries) {
						if (ae.overrideLootTubeStats != null && CheckLevelLootStats(ae.overrideLootTubeStats)) {
							evts.Add(new evtInfo(relay.nameKey, lck, ardousness, leg));
						}
						++ardousness;
					}

				}

				// Incremented outside the null check, so a leg whose level details are missing
				// still uses up its index; a relay's third key is always leg 2.
				++leg;
			}
        }
        
		if (evts.Count > 0) {
			AddHeader(relayHeaderKey);
		}
		
		foreach (evtInfo ei in evts) {
			RelaySourceUI certUI = AddListEntry(relayPrefab).GetComponent<RelaySourceUI>();
            certUI.Init(RelayManager.GetRelayByNameKey(ei.eventName),LevelLoader.GetLevelDetailsByKey(ei.levelKey, AccountManager.LevelDifficulty.MAX_DIFF), ei.ardousness, ei.leg);
		}
	}
	
	/// <summary>
	/// True only when the named table resolves to a non-null entry in masterLootTableDictById and
	/// that table drops the item.
	/// </summary>
	private bool LootTableContainsItem(string tableName, int itemId)
	{
		int tableId = LootTable.GetLootTableIdByName(tableName);
		LootTable table;
		return LootTable.masterLootTableDictById.TryGetValue(tableId, out table) && (table != null && table.DoesDropItem(itemId));
	}

	/// <summary>
	/// One entry per non-daily chest whose loot table holds the item; each entry gets only the
	/// negated purchaseWithGameMoney flag, not the chest record.
	/// </summary>
	private void GetLootChests()
	{
		List<bool> chestsToShow = new List<bool>();

		for(int i = 0; i < LootChest.masterLootChestList.Count; i++) {
			LootChestRecord lc = LootChest.masterLootChestList[i];
			if(lc.dailyChest == false && LootTableContainsItem(lc.lootTable, itemID)) {
				chestsToShow.Add( ! lc.purchaseWithGameMoney);
			}
		}

		if (chestsToShow.Count > 0)
		{
			AddHeader(chestHeaderKey);
		}
		
		foreach (bool show in chestsToShow) {
			LootChestSourceUI chestsUI = AddListEntry(chestPrefab).GetComponent<LootChestSourceUI>();
			chestsUI.Init(show);

		}
	}

	/// <summary>
	/// Adds one LeaderboardSourceUI per displayed leaderboard that has at least one reward rank
	/// containing the item, with a single header before the first of them.
	/// </summary>
	private void GetLeaderboardRewards()
	{
		bool hasHeader = false;
		List<string> instances;
		List<LeaderboardManager.LeaderboardMeta> leaderboardList = LeaderboardManager.GetLeaderboardsToDisplay(out instances);
		foreach (LeaderboardManager.LeaderboardMeta lb in leaderboardList) {
			List<LeaderboardManager.LeaderboardRewardRank> rewardsList = new List<LeaderboardManager.LeaderboardRewardRank>();
			var rewards = LeaderboardManager.GetLeaderboardRewardsList(lb.type);
			if(rewards != null) {
				foreach (LeaderboardManager.LeaderboardRewardRank lr in rewards) {
					if (lr.rewards.ContainsKey(itemID)) {
						rewardsList.Add(lr);
					}
				}

				if (rewardsList.Count > 0) {
					// hasHeader makes sure the header is added only once across all leaderboards,
					// just ahead of the first matching entry.
					if(!hasHeader) {
						hasHeader = true;
						AddHeader(leaderboardHeaderKey);
					}
					LeaderboardSourceUI leaderUI = AddListEntry(leaderboardPrefab).GetComponent<LeaderboardSourceUI>();
					leaderUI.Init(rewardsList, lb.type, int.MaxValue, 100, lb.levelKey, lb.evt);
				}

			}
		}

	}


	/// <summary>
	/// No data lookup here; the section appears only when the item ID equals NemesisDiskID, and the
	/// spawned prefab gets no Init call.
	/// </summary>
	private void GetNemesisSource()
	{
		if (NemesisDiskID == itemID) {
			AddHeader(nemesisSourceKey);
			AddListEntry(nemesisSourcePrefab);
		}
	}

	/// <summary>
	/// Holds one event or relay match for the rows built later: the name used to look it up again,
	/// its level key, its arduousness (0 for base loot) and, for relays, the leg index (0
	/// otherwise).
	/// </summary>
	private class evtInfo {
		public evtInfo(string en, string lk, int a, int l = 0) {
			eventName = en;
			levelKey = lk;
			ardousness = a;
			leg = l;
		}
		public string eventName;
		public string levelKey;
		public int ardousness;
		public int leg;
	}
}
