using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// What the window, widget and page prefabs hold beyond their references: the elements of the
	// arrays the code indexes (as many as it indexes or the data implies), the widgets of each
	// window's frames, the classes of the prefabs a widget instantiates and asks for, references
	// that are one object, and the world map with a node for each level. Blank, no layout, no art;
	// each is added once per placeholder.
	public static class WindowParts
	{
		// The widgets each window spawns into its frames (BaseWindow.widgetSlots).
		static readonly Dictionary<Type, string[]> Widgets = new Dictionary<Type, string[]> {
			{ typeof(EquipPanelUI), new[] { "EquipSlots", "EquipCategoryInventory", "SimplePlayerPreview" } },
			{ typeof(WhereToFindPopupWindow), new[] { "WhereToFindItem" } },
		};

		// Source prefabs whose class is not "<field>SourceUI" (campaignPrefab carries CampaignSourceUI).
		static readonly Dictionary<string, string> Sources = new Dictionary<string, string> {
			{ "craftedPrefab", "CraftingSourceUI" },
			{ "chestPrefab", "LootChestSourceUI" },
		};

		public static void Dress(MonoBehaviour mb)
		{
			BaseWindow window = mb as BaseWindow;
			string[] keys;
			if (window != null && window.widgetSlots.Length == 0 && Widgets.TryGetValue(window.GetType(), out keys)) {
				window.widgetSlots = keys.Select(k => new WidgetFrame { widgetKey = k, rect = Placeholders.Child<RectTransform>(window, k, true) }).ToArray();
			}
			MissionPreviewPanelUI preview = mb as MissionPreviewPanelUI;
			if (preview != null && preview.goalStarImages.Length == 0) {
				preview.goalStarImages = Blanks<Image>(preview, "GoalStar", 3);
			}
			LootChestMenuUI chests = mb as LootChestMenuUI;
			if (chests != null && chests.lootChestPanels.Length == 0) {
				chests.lootChestPanels = Blanks<LootChestPanelBase>(chests, "LootChestPanel", LootChest.masterLootChestList.Count(x => !x.dailyChest));
			}
			EquipSlotsWidget slots = mb as EquipSlotsWidget;
			if (slots != null && slots.equipSlots.Length == 0) {
				// one per visible slot, in slot order
				List<EquipSlotUI> visible = new List<EquipSlotUI>();
				for (int i = 0; i < (int)EquipSlot.COUNT; i++) {
					if (EquipableJaltaria.IsEquipSlotVisible(i)) {
						EquipSlotUI slot = Blanks<EquipSlotUI>(slots, ((EquipSlot)i).ToString(), 1)[0];
						slot.slotType = (EquipSlot)i;
						visible.Add(slot);
					}
				}
				slots.equipSlots = visible.ToArray();
			}
			BuyGemsPanelUI gems = mb as BuyGemsPanelUI;
			if (gems != null && gems.gemPackageItemIDs.Count == 0) {
				gems.gemPackageItemIDs = StoreRows(true); // the store's items sold for real money
				gems.gemPackageList.gemListItems = Blanks<GemStoreListItem>(gems.gemPackageList, "GemPack", gems.gemPackageItemIDs.Count);
			}
			if (mb is WhereToFindItemWidget) {
				SourcePrefabs(mb);
			}
			DifficultySelectWindow difficulty = mb as DifficultySelectWindow;
			if (difficulty != null && difficulty.GetComponentsInChildren<DifficultyPanelUI>(true).Length == 0) {
				// the level's own difficulty, then one per difficulty a level of the table offers
				LevelLoader.LoadLevelDb();
				int count = LevelLoader.Zones.SelectMany(z => z.levels).Select(l => l.selectableArduousnessEntries.Count).DefaultIfEmpty(0).Max();
				DifficultyPanelUI[] panels = Blanks<DifficultyPanelUI>(difficulty, "DifficultyPanel", count + 1);
				for (int i = 0; i < panels.Length; i++) {
					panels[i].normalDifficulty = i == 0;
					panels[i].difficultyLevelValue = i - 1;
				}
			}
			MenuCraftingUI crafting = mb as MenuCraftingUI;
			if (crafting != null && crafting.recipeComponentsList != crafting.recipeComponentsPanel.componentList) {
				// the window's recipe lists are the recipe panel's
				UnityEngine.Object.DestroyImmediate(crafting.recipeComponentsList.gameObject);
				UnityEngine.Object.DestroyImmediate(crafting.recipeProductsList.gameObject);
				crafting.recipeComponentsList = crafting.recipeComponentsPanel.componentList;
				crafting.recipeProductsList = crafting.recipeComponentsPanel.productList;
			}
			MenuItemsUI store = mb as MenuItemsUI;
			if (store != null && store.storeCategories.Length == 0) {
				store.storeCategories = StoreCategories(store);
			}
			MenuMapUI map = mb as MenuMapUI;
			if (map != null && map.zoneButtons.Length == 0) {
				Map(map);
			}
		}

		// The store page's tabs: one for each item type the store sells for gold or gems (the rows
		// that name no product; the others are the gem store's), in the store table's order. The
		// displayed category is the tab of its type.
		static StoreCategoryUI[] StoreCategories(MenuItemsUI store)
		{
			List<StoreCategoryUI> tabs = new List<StoreCategoryUI>();
			foreach (LootItem.ItemType type in StoreRows(false).Where(LootItem.masterItemDict.ContainsKey).Select(id => LootItem.masterItemDict[id].type).Distinct()) {
				StoreCategoryUI tab = type == store.displayedCategory.lootItemType ? store.displayedCategory : Placeholders.Child<StoreCategoryUI>(store, type + "Category", true);
				tab.lootItemType = type;
				tabs.Add(tab);
			}
			return tabs.ToArray();
		}

		// The item ids of the store table's rows that name a product, sold for real money (or of
		// those that name none).
		static List<int> StoreRows(bool product)
		{
			List<int> ids = new List<int>();
			CsvReader reader = new CsvReader(StaticDataManager.LoadDataFile(StoreManager.STORE_TABLE_FILE));
			while (!reader.EOF) {
				string[] row = reader.ReadRow();
				int id;
				if (row != null && int.TryParse(row[0], out id) && (row.Length > 1 && row[1].Trim().Length > 0) == product) {
					ids.Add(id);
				}
			}
			return ids;
		}

		// Each "...Prefab" the widget instantiates carries the source class it is asked for.
		static void SourcePrefabs(MonoBehaviour widget)
		{
			foreach (FieldInfo f in widget.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
				GameObject prefab = f.FieldType == typeof(GameObject) ? f.GetValue(widget) as GameObject : null;
				if (prefab == null || !f.Name.EndsWith("Prefab") || prefab.GetComponent<MonoBehaviour>() != null) {
					continue;
				}
				string name;
				if (!Sources.TryGetValue(f.Name, out name)) {
					name = char.ToUpper(f.Name[0]) + f.Name.Substring(1, f.Name.Length - "Prefab".Length - 1) + "SourceUI";
				}
				Type source = typeof(BaseWidget).Assembly.GetType(name);
				if (source != null) {
					Placeholders.Add(prefab, source);
					Placeholders.Fill(prefab, true);
				}
			}
		}

		// The world map: under the map prefab a "<zone>Node" for each zone the map unlocks
		// (MenuMapUI.zoneUnlockLevels) and a node for each of its campaign levels (LevelMeta, the
		// button that loads it, a collider for the map's touches, and the overlay that shows its
		// stars and a friend's progress); the window's zone buttons.
		static void Map(MenuMapUI map)
		{
			LevelLoader.LoadLevelDb();
			GameObject world = EngineHost.CreateAsset("WorldMap");
			UnityEngine.Object.DestroyImmediate(map.worldMapPrefab);
			map.worldMapPrefab = world;
			MapNodeOverlay overlay = Placeholders.Prefab<MapNodeOverlay>("Placeholders/MapNodeOverlay");
			if (overlay.starImages.Length == 0) {
				overlay.starImages = Blanks<Image>(overlay, "Star", 3);
			}
			List<ZoneSeekButton> buttons = new List<ZoneSeekButton>();
			foreach (LevelLoader.ZoneDetails zone in LevelLoader.Zones.Where(z => MenuMapUI.zoneUnlockLevels.ContainsKey(z.name))) {
				EngineHost.CreateAsset(zone.name + "Node").transform.SetParent(world.transform, false);
				foreach (LevelDetails level in zone.levels.Where(l => l.difficulty == AccountManager.LevelDifficulty.NORMAL && l.levelType == AccountManager.LevelType.CAMPAIGN && !l.isDailyMission)) {
					LevelMeta node = Placeholders.Child<LevelMeta>(world.transform, level.key, true);
					node.zoneKey = zone.name;
					node.levelKey = level.key;
					node.overlayPrefab = overlay;
					node.gameObject.AddComponent<BoxCollider>();
					node.gameObject.AddComponent<LoadLevelButton>();
				}
				ZoneSeekButton button = Placeholders.Child<ZoneSeekButton>(map, zone.name + "Button", true);
				button.gameObject.AddComponent<Animator>();
				button.zoneName = zone.name;
				button.mapMenu = map;
				buttons.Add(button);
			}
			map.zoneButtons = buttons.ToArray();
		}

		// Blank children carrying the component, their references filled.
		static T[] Blanks<T>(Component owner, string name, int count) where T : Component
		{
			T[] blanks = new T[count];
			for (int i = 0; i < count; i++) {
				blanks[i] = Placeholders.Child<T>(owner, count > 1 ? name + i : name, true);
				Placeholders.Fill(blanks[i], true);
			}
			return blanks;
		}
	}
}
