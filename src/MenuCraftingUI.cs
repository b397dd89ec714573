/*
 * Drives a crafting menu window that lists blueprints by tab and lets the player drill from a
 * blueprint's recipe down through its components. Selections are kept as a stack of item ids,
 * which is saved to and restored from scene variables so the drill-down path survives a redisplay.
 * Data changes only set dirty flags and stash the blueprint set, and Update later rebuilds one
 * list per frame from them. Crafter success and failure events, tab buttons and view-option
 * toggles all end in ForceRefresh or RefreshLists. View-option filters are static, so every
 * instance of this window shares them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuCraftingUI : BaseWindow
{
	/// <summary>
	/// Tint for the icon of the currently selected tab; UpdateTabs gives every other tab icon
	/// inactiveColor.
	/// </summary>
	public Color activeColor = new Color(0.324f, 1f, 0.809f);

	public Color inactiveColor = new Color(0.059f, 0.727f, 0.539f);

	public TypeFilteredItemList recipeList;

	public InventorySimpleList inventoryList;

	public GameObject blueprintPanel;

	public GameObject inventoryPanel;

	public GameObject glowPanel;

	public RecipeDescriptionPanelUI recipeDescriptionPanel;

	public RecipeComponentsPanelUI recipeComponentsPanel;

	public ItemSourcesPanelUI itemSourcesPanel;

	public ItemDescriptionPanelUI itemDescriptionPanel;

	public RecipeItemList recipeProductsList;

	public RecipeItemList recipeComponentsList;

	public Button backButton;

	public Button blueprintsButton;

	public ItemNavigationChainList itemChainList;

	public Text noneText;

	public Toggle hideUndiscoveredBlueprintsToggle;

	public Toggle reqLevelToggle;

	public Toggle alreadyOwnedToggle;

	public Toggle sortDescending;

	public GameObject viewOptionsPanel;

	public Sprite activeTabSprite;

	public Sprite inactiveTabSprite;

	public Image weaponTab;

	public Image armorTab;

	public Image coreTab;

	public Image accessoryTab;

	public Image componentTab;

	public Image weaponTabIcon;

	public Image armorTabIcon;

	public Image coreTabIcon;

	public Image accessoryTabIcon;

	public Image componentTabIcon;

	public BlueprintTabCTAUI weaponCTA;

	public BlueprintTabCTAUI armorCTA;

	public BlueprintTabCTAUI coreCTA;

	public BlueprintTabCTAUI accessoryCTA;

	public BlueprintTabCTAUI componentCTA;

	public BlueprintDetailsPanelUI blueprintDetailsPanel;

	public Text blueprintTitleText;

	[HideInInspector]
	public static bool filterOwnedBlueprints = false;

	[HideInInspector]
	public static bool filterRequiredLevel = false;

	[HideInInspector]
	public static bool filterHideAlreadyOwnedProducts = false;

	[HideInInspector]
	public static bool filterSortDescending = false;

	/// <summary>
	/// Drill-down path of item ids; the top is the item whose panels are shown, and the back button
	/// appears only once it holds more than one id.
	/// </summary>
	protected Stack<int> selectedItemsChain;

	/// <summary>
	/// Set once the window has displayed; while true, UpdateDisplay skips ShowInitialPanels so a
	/// restored drill-down stays on screen.
	/// </summary>
	protected bool hasBeenShown;

	protected bool isHidden;

	/// <summary>
	/// Blueprint-to-owned-quantity map built by RefreshLists and consumed and nulled by Update in
	/// the same frame that rebuilds the recipe list.
	/// </summary>
	protected Dictionary<StatItemJaltaria, int> allRecipeItems;

	protected bool recipeListNeedsUpdate;

	protected bool inventoryListNeedsUpdate;

	protected bool itemChainListNeedsUpdate;

	protected StatItemJaltaria selectedItem;

	protected StatItemJaltaria lastSelectedBlueprintItem;

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		base.Init(f, w, editorMode);
		// In editor mode only the base setup runs: no lists, stack or event subscriptions are
		// created.
		if (editorMode)
		{
			return;
		}
		recipeList.Init();
		itemChainList.Init();
		selectedItemsChain = new Stack<int>();
		AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded);
		// Each handler is removed before it is added so that a repeated Init leaves exactly one
		// subscription instead of firing the handler twice.
		recipeList.OnSelected -= OnRecipeItemSelected;
		recipeList.OnSelected += OnRecipeItemSelected;
		recipeProductsList.OnSelected -= OnRecipeItemSelectedImmediate;
		recipeProductsList.OnSelected += OnRecipeItemSelectedImmediate;
		recipeComponentsList.OnSelected -= OnRecipeItemSelectedImmediate;
		recipeComponentsList.OnSelected += OnRecipeItemSelectedImmediate;
		Crafter.OnCraftingSuccess -= OnCraftSuccess;
		Crafter.OnCraftingSuccess += OnCraftSuccess;
		Crafter.OnCraftingFailure -= OnCraftFailure;
		Crafter.OnCraftingFailure += OnCraftFailure;
		LootDropSourcesListEntry.OnEntryClicked -= OnClose;
		LootDropSourcesListEntry.OnEntryClicked += OnClose;
		HideViewOptions();
		// If either tab variable is missing, both are reset together so the window opens on the
		// weapon tab with a consistent pair.
		if (UIStateManager.Instance.GetCurrentSceneVar("BlueprintItemTypeFilter") == null || UIStateManager.Instance.GetCurrentSceneVar("BlueprintEquipTypeFilter") == null)
		{
			PushVar("BlueprintItemTypeFilter", LootItem.ItemType.EQUIPABLE.ToString());
			PushVar("BlueprintEquipTypeFilter", EquipableType.WEAPON.ToString());
		}
	}

	/// <summary>
	/// The else-if chain handles at most one dirty flag per frame, so after RefreshLists the recipe
	/// list rebuilds first and the chain list follows on a later frame.
	/// </summary>
	private void Update()
	{
		if (recipeListNeedsUpdate)
		{
			// UpdateList takes the last selection by ref and may replace it; the new value is
			// saved as a scene variable and shown in the details panel.
			recipeList.UpdateList(allRecipeItems, LootItem.ItemType.BLUEPRINT, ref lastSelectedBlueprintItem);
			if (lastSelectedBlueprintItem)
			{
				PushVar("BlueprintListLastSelectedItemID", lastSelectedBlueprintItem.itemId.ToString());
				blueprintDetailsPanel.Init(lastSelectedBlueprintItem);
			}
			recipeListNeedsUpdate = false;
			// An empty grid after the rebuild means no blueprint passed the filters, so the
			// localized "none" message is shown in its place.
			if (recipeList.listGrid.transform.childCount <= 0)
			{
				noneText.text = LocalizationManager.Instance.GetLocalizedString("msg_no_blueprints", "No blueprints available!");
				noneText.gameObject.SetActive(true);
			}
			else
			{
				noneText.gameObject.SetActive(false);
			}
			UpdateTabs();
			// Dropping the map makes the next rebuild depend on a fresh RefreshLists rather than
			// stale quantities.
			allRecipeItems = null;
		}
		else if (inventoryListNeedsUpdate)
		{
			inventoryListNeedsUpdate = false;
		}
		else if (itemChainListNeedsUpdate)
		{
			itemChainList.UpdateList(selectedItemsChain);
			itemChainListNeedsUpdate = false;
		}
	}

	private void UpdateBackButton()
	{
		backButton.gameObject.SetActive(selectedItemsChain.Count > 1);
	}

	protected override void OnDestroy()
	{
		// The singleton is checked first because it may already be gone during teardown.
		if (AccountManager.Instance)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
		}
		recipeList.OnSelected -= OnRecipeItemSelected;
		recipeProductsList.OnSelected -= OnRecipeItemSelectedImmediate;
		recipeComponentsList.OnSelected -= OnRecipeItemSelectedImmediate;
		Crafter.OnCraftingSuccess -= OnCraftSuccess;
		Crafter.OnCraftingFailure -= OnCraftFailure;
		LootDropSourcesListEntry.OnEntryClicked -= OnClose;
		base.OnDestroy();
	}

	private void OnAccountLoaded()
	{
		ForceRefresh();
	}

	/// <summary>
	/// Keeps only BLUEPRINT items and pairs each with the account's owned quantity, which can be
	/// zero when the full item list is the source.
	/// </summary>
	private Dictionary<StatItemJaltaria, int> GetAllRecipeItems()
	{
		Dictionary<StatItemJaltaria, int> recipeItems = new Dictionary<StatItemJaltaria, int>();
		IEnumerable<StatItemJaltaria> source = null;
		if (filterOwnedBlueprints)
		{
			source = AccountManager.Instance.Inventory.Keys;
		}
		else
		{
			source = InventoryManager.InventoryItems;
		}
		foreach (StatItemJaltaria item in source)
		{
			if (item.LootItem.type == LootItem.ItemType.BLUEPRINT && item)
			{
				int inventoryQuantityByItemId = AccountManager.Instance.GetInventoryQuantityByItemId(item.itemId);
				recipeItems.Add(item, inventoryQuantityByItemId);
			}
		}
		return recipeItems;
	}

	private void RefreshLists()
	{
		allRecipeItems = GetAllRecipeItems();
		recipeListNeedsUpdate = true;
		inventoryListNeedsUpdate = true;
		itemChainListNeedsUpdate = true;
	}

	private void ShowRecipeItem(StatItemJaltaria selectedItem)
	{
		string recipeID = selectedItem.LootItem.recipeID;
		RecipeRecord recipeByID = Crafter.GetRecipeByID(recipeID);
		if (recipeByID != null)
		{
			ShowCraftingPanels(recipeByID);
		}
	}

	private void OnRecipeItemSelected(ListItemBase listItem)
	{
		TutorialAlert();
		// Moves the highlight: the row for the previous selection is cleared and the row for the
		// clicked item is set, without rebuilding the list.
		foreach (ListItemBase row in recipeList.ListItems)
		{
			if (row is StatItemListItem)
			{
				if ((row as StatItemListItem).Item == lastSelectedBlueprintItem)
				{
					row.IsSelected = false;
				}
				if ((row as StatItemListItem).Item == (listItem as StatItemListItem).Item)
				{
					row.IsSelected = true;
				}
			}
		}
		lastSelectedBlueprintItem = (listItem as StatItemListItem).Item;
		if (lastSelectedBlueprintItem)
		{
			PushVar("BlueprintListLastSelectedItemID", lastSelectedBlueprintItem.itemId.ToString());
			blueprintDetailsPanel.Init(lastSelectedBlueprintItem);
		}
	}

	/// <summary>
	/// Products and component rows skip the details step and drill down at once.
	/// </summary>
	private void OnRecipeItemSelectedImmediate(ListItemBase listItem)
	{
		TutorialAlert();
		selectedItem = (listItem as StatItemListItem).Item;
		Proceed();
	}

	public void OnProceedWithSelectedRecipeClick()
	{
		selectedItem = lastSelectedBlueprintItem;
		Proceed();
	}

	/// <summary>
	/// Adds the selected item to the drill-down path and shows its panels; clicking the item
	/// already on top is ignored.
	/// </summary>
	public void Proceed()
	{
		int chainId = selectedItem.itemId;
		if (selectedItemsChain.Count > 0 && chainId == selectedItemsChain.Peek())
		{
			Debug.LogWarning("Re-clicked current item, doing nothing..");
			return;
		}
		// With an empty path the selection is a blueprint, so its recipe is shown and the id
		// pushed is the recipe's product rather than the blueprint.
		if (selectedItemsChain.Count <= 0)
		{
			ShowRecipeItem(selectedItem);
			string recipeID = selectedItem.LootItem.recipeID;
			RecipeRecord recipeByID = Crafter.GetRecipeByID(recipeID);
			if (recipeByID != null && recipeByID.products != null && recipeByID.products.Count > 0)
			{
				// The loop keeps the last key it enumerates; for a one-product recipe with product
				// 42 the path starts with 42. With no recipe or no products the blueprint's own id
				// is pushed.
				foreach (int key in recipeByID.products.Keys)
				{
					chainId = key;
				}
			}
		}
		else
		{
			ShowPanelsForItem(selectedItem);
		}
		// The path is saved on every push so FetchData can rebuild it after a redisplay.
		selectedItemsChain.Push(chainId);
		SaveSelectedItemsChain();
		itemChainList.UpdateList(selectedItemsChain);
		UpdateBackButton();
	}

	/// <summary>
	/// Shows a recipe when the item can be crafted and a known recipe item exists for it; otherwise
	/// it shows the leaf description and drop-source panels.
	/// </summary>
	private void ShowPanelsForItem(StatItemJaltaria selectedItem)
	{
		List<int> ret = null;
		if (selectedItemsChain.Count <= 0)
		{
			ShowRecipeItem(selectedItem);
		}
		else if (Crafter.ItemIsCrafted(selectedItem.itemId, out ret))
		{
			bool recipeShown = false;
			// Only the first id that resolves to a known item is used; the rest are ignored.
			foreach (int item in ret)
			{
				StatItemJaltaria itemById = InventoryManager.GetItemById(item);
				if (itemById)
				{
					recipeShown = true;
					ShowRecipeItem(itemById);
					break;
				}
			}
			if (!recipeShown)
			{
				ShowItemLeafPanels(selectedItem.itemId);
			}
		}
		else
		{
			ShowItemLeafPanels(selectedItem.itemId);
		}
	}

	/// <summary>
	/// Lists are rebuilt so quantities change, then the result window is opened with scene
	/// variables describing the crafted products and their counts.
	/// </summary>
	private void OnCraftSuccess()
	{
		RefreshLists();
		PushVar("RIPTitleKey", "craft_success_title");
		PushVar("RIPChestOrReward", false.ToString());
		// Crafted products and their craft counts are passed to the result window as one JSON
		// object string.
		PushVar("RIPItems", JsonUtils.DictToJSON(Crafter.GetLastCraftedRecipeProductsWithCraftCount()).ToString());
		OpenOther("ReceivedItem");
		recipeComponentsPanel.Refresh();
	}

	private void OnCraftFailure()
	{
		// On failure the drill-down is discarded and the window returns to the blueprint list
		// before the error box is shown.
		selectedItemsChain.Clear();
		SaveSelectedItemsChain();
		RefreshLists();
		ShowInitialPanels();
		MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_crafting_failed", string.Empty), null, false);
		Analytics.LogAnalytic("Errors", "Type", "CraftingFailed");
		recipeComponentsPanel.Refresh();
	}

	/// <summary>
	/// Restores selection state from scene variables before the base display runs; an initial item
	/// id is popped so it applies only once.
	/// </summary>
	public void FetchData(string sceneKey)
	{
		PushVar("BlueprintReqLevelFilter", filterRequiredLevel.ToString());
		PushVar("BlueprintShowOwnedFilter", filterHideAlreadyOwnedProducts.ToString());
		PushVar("BlueprintSortDescending", filterSortDescending.ToString());
		string itemIdText = UIStateManager.Instance.GetCurrentSceneVar("BlueprintListLastSelectedItemID");
		string initialItemId = UIStateManager.Instance.PopCurrentSceneVar("CraftingSelectedItemIDInitial");
		if (initialItemId != null)
		{
			// Marking the window as shown stops UpdateDisplay from replacing the panels that the
			// initial item is about to open.
			hasBeenShown = true;
			itemIdText = initialItemId;
		}
		int itemId = -1;
		// A missing or non-numeric id fails TryParse and clears the selection.
		if (int.TryParse(itemIdText, out itemId))
		{
			lastSelectedBlueprintItem = InventoryManager.GetItemById(itemId);
		}
		else
		{
			lastSelectedBlueprintItem = null;
		}
		if (initialItemId != null)
		{
			// The initial item is treated as a blueprint chosen from the list, and the saved path
			// is not restored.
			OnProceedWithSelectedRecipeClick();
			return;
		}
		RestoreSelectedItemsChain();
		if (selectedItemsChain.Count > 0)
		{
			// The top id is popped and then pushed again by Proceed, which also redraws the panels
			// for it.
			selectedItem = InventoryManager.GetItemById(selectedItemsChain.Pop());
			if (selectedItem)
			{
				Proceed();
			}
		}
	}

	/// <summary>
	/// FetchData runs first so that restored selections are in place before the base display and
	/// the list rebuild.
	/// </summary>
	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);
		base.UpdateDisplay(sceneKey);
		blueprintTitleText.text = string.Empty;
		if (!isHidden)
		{
			RefreshLists();
			if (!hasBeenShown)
			{
				ShowInitialPanels();
			}
			// The tutorial check is delayed by 0.2 seconds rather than run in the same call.
			Invoke("CheckTutorial", 0.2f);
		}
		hasBeenShown = true;
		isHidden = false;
	}

	public override void OnClose()
	{
		// Both flags are cleared, so the next UpdateDisplay starts again from the blueprint
		// panels.
		isHidden = (hasBeenShown = false);
		selectedItemsChain.Clear();
		SaveSelectedItemsChain();
		MenuManager.Instance.Player.ReInitPlayer(CharacterManager.Instance.SelectedCharacter);
		base.OnClose();
	}

	/// <summary>
	/// Escape order: step back in the path, else return to the blueprint list, else close view
	/// options, else close the window.
	/// </summary>
	public override void OnBackButton()
	{
		if (backButton.isActiveAndEnabled)
		{
			HandleBackCLick();
		}
		else if (blueprintsButton.isActiveAndEnabled)
		{
			HandleCloseToBlueprintClick();
		}
		else if (viewOptionsPanel.activeInHierarchy)
		{
			HideViewOptions();
		}
		else
		{
			// This calls the base close directly, so the path clearing and player re-init in this
			// class's OnClose do not run on this route.
			base.OnClose();
		}
	}

	private void CheckTutorial()
	{
		// The crafting tutorial is offered only after the crafting intro tutorial has been shown.
		if (TutorialManager.HasTutorialShown(TutorialId.CraftingIntro))
		{
			TutorialManager.ShowTutorialIfNeeded(TutorialId.Crafting, this);
		}
	}

	public void HandleCloseToBlueprintClick()
	{
		selectedItemsChain.Clear();
		SaveSelectedItemsChain();
		itemChainListNeedsUpdate = true;
		ShowInitialPanels();
		ForceRefresh();
	}

	/// <summary>
	/// Pops one level; an empty path returns to the blueprint list, otherwise the new top item's
	/// panels are shown.
	/// </summary>
	public void HandleBackCLick()
	{
		if (selectedItemsChain.Count > 0)
		{
			selectedItemsChain.Pop();
			SaveSelectedItemsChain();
			if (selectedItemsChain.Count <= 0)
			{
				ShowInitialPanels();
			}
			else
			{
				StatItemJaltaria itemById = InventoryManager.GetItemById(selectedItemsChain.Peek());
				if (itemById)
				{
					ShowPanelsForItem(itemById);
				}
				else
				{
					// An id that no longer resolves drops the view back to the blueprint list
					// instead of showing empty panels.
					Debug.LogError("MenuCraftingUI::HandleBackCLick - bad itemid in display chain!");
					ShowInitialPanels();
				}
			}
			itemChainList.UpdateList(selectedItemsChain);
		}
		// The refresh and back-button update run even when the path was already empty.
		ForceRefresh();
		UpdateBackButton();
	}

	/// <summary>
	/// Blueprint-list mode: every recipe and item panel is hidden, as are both navigation buttons.
	/// </summary>
	private void ShowInitialPanels()
	{
		blueprintPanel.SetActive(true);
		glowPanel.SetActive(false);
		recipeDescriptionPanel.gameObject.SetActive(false);
		recipeComponentsPanel.gameObject.SetActive(false);
		itemSourcesPanel.gameObject.SetActive(false);
		itemDescriptionPanel.gameObject.SetActive(false);
		backButton.gameObject.SetActive(false);
		blueprintsButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Recipe mode: recipe description and components are shown with the navigation buttons;
	/// item-leaf panels are hidden.
	/// </summary>
	private void ShowCraftingPanels(RecipeRecord rcp)
	{
		blueprintPanel.SetActive(false);
		glowPanel.SetActive(true);
		recipeDescriptionPanel.gameObject.SetActive(true);
		recipeComponentsPanel.gameObject.SetActive(true);
		itemSourcesPanel.gameObject.SetActive(false);
		itemDescriptionPanel.gameObject.SetActive(false);
		backButton.gameObject.SetActive(true);
		blueprintsButton.gameObject.SetActive(true);
		recipeDescriptionPanel.Init(rcp);
		recipeComponentsPanel.Init(rcp);
	}

	/// <summary>
	/// Leaf mode, for items with no shown recipe: description and drop sources for the id are shown
	/// in place of recipe panels.
	/// </summary>
	private void ShowItemLeafPanels(int itemID)
	{
		blueprintPanel.SetActive(false);
		recipeDescriptionPanel.gameObject.SetActive(false);
		recipeComponentsPanel.gameObject.SetActive(false);
		glowPanel.SetActive(true);
		itemDescriptionPanel.gameObject.SetActive(true);
		itemSourcesPanel.gameObject.SetActive(true);
		backButton.gameObject.SetActive(true);
		blueprintsButton.gameObject.SetActive(true);
		itemDescriptionPanel.Init(itemID);
		itemSourcesPanel.Init(itemID);
		StatItemJaltaria itemById = InventoryManager.GetItemById(itemID);
		string recipeID = itemById.LootItem.recipeID;
		RecipeRecord recipeByID = Crafter.GetRecipeByID(recipeID);
	}

	public void ShowViewOptions()
	{
		viewOptionsPanel.SetActive(true);
	}

	/// <summary>
	/// Closing without applying resets the toggles to the stored filters, which discards unsaved
	/// toggle changes.
	/// </summary>
	public void HideViewOptions()
	{
		hideUndiscoveredBlueprintsToggle.isOn = filterOwnedBlueprints;
		reqLevelToggle.isOn = filterRequiredLevel;
		alreadyOwnedToggle.isOn = filterHideAlreadyOwnedProducts;
		sortDescending.isOn = filterSortDescending;
		viewOptionsPanel.SetActive(false);
	}

	/// <summary>
	/// Applies the toggles to the static filters, saves the account cookie and mirrors three of the
	/// filters into scene variables before refreshing.
	/// </summary>
	public void SetViewOptions()
	{
		filterOwnedBlueprints = hideUndiscoveredBlueprintsToggle.isOn;
		filterRequiredLevel = reqLevelToggle.isOn;
		filterHideAlreadyOwnedProducts = alreadyOwnedToggle.isOn;
		filterSortDescending = sortDescending.isOn;
		AccountManager.Instance.SaveCookie();
		PushVar("BlueprintReqLevelFilter", filterRequiredLevel.ToString());
		PushVar("BlueprintShowOwnedFilter", filterHideAlreadyOwnedProducts.ToString());
		PushVar("BlueprintSortDescending", filterSortDescending.ToString());
		viewOptionsPanel.SetActive(false);
		ForceRefresh();
	}

	public void SetTabWeapon()
	{
		SetBlueprintFilter(LootItem.ItemType.EQUIPABLE, EquipableType.WEAPON);
	}

	public void SetTabArmor()
	{
		SetBlueprintFilter(LootItem.ItemType.EQUIPABLE, EquipableType.ARMOR);
	}

	public void SetTabCore()
	{
		SetBlueprintFilter(LootItem.ItemType.EQUIPABLE, EquipableType.CORE);
	}

	public void SetTabAccessory()
	{
		SetBlueprintFilter(LootItem.ItemType.EQUIPABLE, EquipableType.ACCESSORY);
	}

	public void SetTabComponent()
	{
		SetBlueprintFilter(LootItem.ItemType.COMPONENT, EquipableType.NONE);
	}

	/// <summary>
	/// Changing tabs clears the selected blueprint, stores -1 as its id and refreshes, so the
	/// details panel does not show an item from another tab.
	/// </summary>
	public void SetBlueprintFilter(LootItem.ItemType type, EquipableType equipType)
	{
		PushVar("BlueprintItemTypeFilter", type.ToString());
		PushVar("BlueprintEquipTypeFilter", equipType.ToString());
		lastSelectedBlueprintItem = null;
		PushVar("BlueprintListLastSelectedItemID", "-1");
		ForceRefresh();
	}

	/// <summary>
	/// Highlights the tab that matches the stored filters and sets each tab's badge from the
	/// account's blueprints.
	/// </summary>
	public void UpdateTabs()
	{
		weaponTab.sprite = inactiveTabSprite;
		armorTab.sprite = inactiveTabSprite;
		coreTab.sprite = inactiveTabSprite;
		accessoryTab.sprite = inactiveTabSprite;
		componentTab.sprite = inactiveTabSprite;
		weaponTabIcon.color = inactiveColor;
		armorTabIcon.color = inactiveColor;
		coreTabIcon.color = inactiveColor;
		accessoryTabIcon.color = inactiveColor;
		componentTabIcon.color = inactiveColor;
		string itemTypeFilter = UIStateManager.Instance.GetCurrentSceneVar("BlueprintItemTypeFilter");
		string equipTypeFilter = UIStateManager.Instance.GetCurrentSceneVar("BlueprintEquipTypeFilter");
		// A missing item-type variable falls back to BLUEPRINT, which matches no tab, so all tabs
		// stay inactive and the title is not set. Enum.Parse throws if a stored string names no
		// enum member.
		LootItem.ItemType itemType = (itemTypeFilter != null) ? ((LootItem.ItemType)Enum.Parse(typeof(LootItem.ItemType), itemTypeFilter)) : LootItem.ItemType.BLUEPRINT;
		EquipableType equipableType = (equipTypeFilter == null) ? EquipableType.NONE : ((EquipableType)Enum.Parse(typeof(EquipableType), equipTypeFilter));
		// COMPONENT is checked before the equip type, so the stored NONE equip type for that tab
		// never matters.
		if (itemType == LootItem.ItemType.COMPONENT)
		{
			blueprintTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_bp_title_components", "Components");
			componentTab.sprite = activeTabSprite;
			componentTabIcon.color = activeColor;
		}
		else if (equipableType == EquipableType.WEAPON)
		{
			blueprintTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_bp_title_weapons", "Weapons");
			weaponTab.sprite = activeTabSprite;
			weaponTabIcon.color = activeColor;
		}
		else if (equipableType == EquipableType.ARMOR)
		{
			blueprintTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_bp_title_armor", "Armor");
			armorTab.sprite = activeTabSprite;
			armorTabIcon.color = activeColor;
		}
		else if (equipableType == EquipableType.CORE)
		{
			blueprintTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_bp_title_cores", "Cores");
			coreTab.sprite = activeTabSprite;
			coreTabIcon.color = activeColor;
		}
		else if (equipableType == EquipableType.ACCESSORY)
		{
			blueprintTitleText.text = LocalizationManager.Instance.GetLocalizedString("key_bp_title_accessories", "Accessories");
			accessoryTab.sprite = activeTabSprite;
			accessoryTabIcon.color = activeColor;
		}
		bool componentHasNew = false;
		bool weaponHasNew = false;
		bool armorHasNew = false;
		bool coreHasNew = false;
		bool accessoryHasNew = false;
		int componentCraftable = 0;
		int weaponCraftable = 0;
		int armorCraftable = 0;
		int coreCraftable = 0;
		int accessoryCraftable = 0;
		// Only blueprints in the account inventory count. Each one adds 1 to its tab when its
		// recipe can be crafted recursively from that inventory and marks the tab new when the
		// blueprint is new; three weapon blueprints with two craftable and one new give
		// SetCTA(true, 2).
		foreach (StatItemJaltaria key in AccountManager.Instance.Inventory.Keys)
		{
			if (key.LootItem.type != LootItem.ItemType.BLUEPRINT)
			{
				continue;
			}
			StatItemJaltaria blueprintCraftedItem = ToolTipComponent.GetBlueprintCraftedItem(key);
			// Blueprints whose crafted item cannot be resolved are skipped entirely.
			if (!blueprintCraftedItem)
			{
				continue;
			}
			bool isNew = AccountManager.Instance.ItemIsOLNew(key.itemId);
			RecipeRecord recipeByID = Crafter.GetRecipeByID(key.LootItem.recipeID);
			int craftable = (recipeByID != null && Crafter.CanCraftRecipeRecursive(recipeByID, AccountManager.Instance.Inventory)) ? 1 : 0;
			if (blueprintCraftedItem.LootItem.type == LootItem.ItemType.COMPONENT)
			{
				componentHasNew |= isNew;
				componentCraftable += craftable;
				continue;
			}
			EquipableType equipTypeForItemID = EquipableJaltaria.GetEquipTypeForItemID(blueprintCraftedItem.itemId);
			// Equip types other than the four tabs are not counted.
			switch (equipTypeForItemID)
			{
			case EquipableType.WEAPON:
				weaponHasNew |= isNew;
				weaponCraftable += craftable;
				break;
			case EquipableType.ARMOR:
				armorHasNew |= isNew;
				armorCraftable += craftable;
				break;
			case EquipableType.CORE:
				coreHasNew |= isNew;
				coreCraftable += craftable;
				break;
			case EquipableType.ACCESSORY:
				accessoryHasNew |= isNew;
				accessoryCraftable += craftable;
				break;
			}
		}
		weaponCTA.SetCTA(weaponHasNew, weaponCraftable);
		armorCTA.SetCTA(armorHasNew, armorCraftable);
		coreCTA.SetCTA(coreHasNew, coreCraftable);
		accessoryCTA.SetCTA(accessoryHasNew, accessoryCraftable);
		componentCTA.SetCTA(componentHasNew, componentCraftable);
	}

	/// <summary>
	/// Stack enumeration runs top-first, so after pushing 10 then 20 the saved text is "20:10"; an
	/// empty or null path saves an empty string.
	/// </summary>
	private void SaveSelectedItemsChain()
	{
		string chainText = string.Empty;
		if (selectedItemsChain != null)
		{
			foreach (int item in selectedItemsChain)
			{
				if (chainText.Length > 0)
				{
					chainText += ":";
				}
				chainText += item;
			}
		}
		PushVar("SelectedItemChain", chainText);
	}

	/// <summary>
	/// Rebuilds the path from the saved text, skipping ids that do not parse or do not resolve to
	/// an item.
	/// </summary>
	private void RestoreSelectedItemsChain()
	{
		string chainText = UIStateManager.Instance.GetCurrentSceneVar("SelectedItemChain");
		selectedItemsChain.Clear();
		if (chainText != null && chainText.Length > 0)
		{
			lastSelectedBlueprintItem = null;
			string[] chainIds = chainText.Split(':');
			// Walking the parts from last to first pushes the bottom id first, so "20:10" pushes
			// 10 then 20 and the original order comes back.
			for (int i = chainIds.Length - 1; i >= 0; i--)
			{
				int itemId = -1;
				if (int.TryParse(chainIds[i], out itemId))
				{
					StatItemJaltaria itemById = InventoryManager.GetItemById(itemId);
					if (null != itemById)
					{
						// Only the first restored item that can be crafted and has a known recipe
						// item decides the selected blueprint, which is saved and marks the recipe
						// list for a rebuild.
						if (!lastSelectedBlueprintItem)
						{
							List<int> ret = null;
							if (Crafter.ItemIsCrafted(itemById.itemId, out ret))
							{
								foreach (int item in ret)
								{
									StatItemJaltaria recipeItem = InventoryManager.GetItemById(item);
									if (recipeItem)
									{
										lastSelectedBlueprintItem = recipeItem;
										PushVar("BlueprintListLastSelectedItemID", lastSelectedBlueprintItem.itemId.ToString());
										recipeListNeedsUpdate = true;
										break;
									}
								}
							}
						}
						selectedItemsChain.Push(itemId);
					}
				}
			}
		}
	}
}
