/*
 * Drives the pet menu: a list of pets, a 3D preview of the chosen pet under a marker, its price,
 * level and effect texts, and a buy button. Selecting a list item equips the pet if the account
 * owns it, then previews it. Buying goes through a yes/no box to the store, and the purchase
 * callback equips the new pet. Account loads, opening and purchases only set petListNeedsUpdate,
 * and the next Update rebuilds the list and previews the selected character's equipped pet.
 * Preview building runs as a coroutine, and displayedPetItemId records which pet mesh is currently
 * built.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class MenuPetsUI : SwipeMenu
{
  public PetInventoryList petList;

  public Transform petMeshLocationMarker;

  public Text costField;
  public Text premiumCostField;
  public Text reqLevelField;
  public Text effectDescription;

  public Button buyButton;

  /// <summary>
  /// Item id of the pet mesh now under the marker, or -1 when none; CleanupPet resets it so the
  /// next UpdatePetMesh rebuilds instead of returning early.
  /// </summary>
  protected int displayedPetItemId = -1;
  protected StatItemListItem selectedPetListItem;

  /// <summary>
  /// Set by UpdateDisplays and cleared by Update, so several triggers within one frame cause a
  /// single list rebuild.
  /// </summary>
  protected bool petListNeedsUpdate;
  protected GameObject petMesh;

  protected bool ignoreSwipe;

  #region Override Methods

  public override void Init()
  {
    petList.Init();
    AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
    // Removing before adding keeps a repeated Init from subscribing the handler twice; the store
    // event below follows the same pattern.
    petList.OnSelected -= OnPetSelected;
    petList.OnSelected += OnPetSelected;

    StoreManager.Instance.OnItemPurchased -= HandleItemPurchased;
    StoreManager.Instance.OnItemPurchased += HandleItemPurchased;

    if (buyButton != null)
    {
      buyButton.interactable = false;
    }

    // Runs with displayedPetItemId still at -1, so the button ends up shown but not interactable
    // until a pet is previewed.
    UpdateBuyButton();

    base.Init();
  }

  protected override void OnDestroy()
  {
    if (AccountManager.Instance != null)
    {
      AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
    }

    StoreManager.Instance.OnItemPurchased -= HandleItemPurchased;
    base.OnDestroy();
  }

  #endregion

  #region Callbacks
  
  private void OnAccountLoaded()
  {
    UpdateDisplays();
  }
  
  private void Update()
  {
    if (petListNeedsUpdate)
    {
      // UpdateList returns the list item treated as selected; ShowPet then falls back to the first
      // list entry when the equipped id is negative.
      selectedPetListItem = petList.UpdateList(InventoryManager.InventoryItems);
      ShowPet(CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)LootItem.LootType.PET]);
      petListNeedsUpdate = false;
    }
  }

  public override void Open()
  {
    base.Open();
    UpdateDisplays();
  }
  
  protected void CleanupPet()
  {
    // Remove all the old pet meshes in the scene.
    PetController[] olderPets = petMeshLocationMarker.GetComponentsInChildren<PetController>();
    if (olderPets != null && olderPets.Length > 0)
    {
      foreach (PetController existingPet in olderPets)
      {
        // When the tracked mesh is among these children, clearing petMesh here stops the check
        // below from destroying it a second time.
        if (existingPet.gameObject == petMesh)
        {
          petMesh = null;
          displayedPetItemId = -1;
        }
        GameObject.Destroy(existingPet.gameObject);
      }
    }

    if (petMesh != null)
    {
      GameObject.Destroy(petMesh);
      petMesh = null;
      displayedPetItemId = -1;
    }
  }

  public override void Close()
  {
    // Destroying the preview also resets displayedPetItemId, so reopening the menu builds the mesh
    // again.
    CleanupPet();

    // Send potentially new characters back to the server to check their validity.
    ClientRequests.Instance.UpdateCharacter(CharacterManager.Instance.SelectedCharacter);

    base.Close();
  }

  private void UpdateBuyButton()
  {
    if (buyButton != null)
    {
      buyButton.interactable = false;

      bool show = true;

      // Three outcomes: no pet displayed leaves the button shown but disabled; an owned pet hides
      // it; an unowned pet shows it, enabled only when the store allows the purchase.
      if (displayedPetItemId != -1)
      {
        if (AccountManager.Instance.GetInventoryQuantityByItemId(displayedPetItemId) <= 0)
        {
          StatItemJaltaria item = InventoryManager.GetItemById(displayedPetItemId);

          if (StoreManager.Instance.CanPurchaseItem(item))
          {
            buyButton.interactable = true;
          }
        }
        else
        {
          show = false;
        }
      }

      buyButton.gameObject.SetActive(show);
    }
  }
  
  private void UpdateDisplays()
  {
    // Only flags the work; nothing is refreshed while the menu is hidden or before the account has
    // loaded.
    if (IsShown && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
    {
      petListNeedsUpdate = true;
    }
  }

  private void OnPetSelected(ListItemBase listItem)
  {
    if (selectedPetListItem != null)
    {
      selectedPetListItem.IsSelected = false;
    }

    selectedPetListItem = listItem as StatItemListItem;
    selectedPetListItem.IsSelected = true;

    int petItemId = selectedPetListItem.Item.itemId;
    // Only an owned pet is equipped; an unowned one is still previewed so its price shows and it
    // can be bought.
    if (AccountManager.Instance.GetInventoryQuantityByItemId(petItemId) > 0)
    {
      if (!EquipPet(selectedPetListItem.Item.itemId))
      {
        petItemId = -1;
      }
    }

    ShowPet(petItemId);
    UpdateBuyButton();
  }

  private bool EquipPet(int petEquipId)
  {
    // Compares against the selected character only, but when the id differs it equips every
    // character; the first character that refuses shows the required-level message, logs the
    // analytic and ends the loop.
    if (petEquipId != CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)LootItem.LootType.PET]) // Don't bother with setting it if it is already equipped.
    {
      foreach (CharacterJaltaria cjpf in CharacterManager.Instance.characters.Values)
      {
        bool equipChanged = cjpf.EquipItemToSlot(petEquipId, (int)LootItem.LootType.PET);
        if (!equipChanged)
        {
          MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_pet_required_level"));
          Analytics.LogAnalytic("Errors", "Type", "PetLevelFailed");
          return true;
        }
      }
    }
    return true;
  }

  private void ShowPet(int petItemId)
  {
    // The marker is visible only while the menu is shown and an id is given; UpdatePetMesh turns
    // it on again after a mesh is built.
    petMeshLocationMarker.gameObject.SetActive(IsShown && petItemId >= 0);

    // Check if PetList is populated and if an item is already selected...
    if ((petItemId < 0) && (petList != null) && (petList.listGrid != null) && (petList.listGrid.transform.childCount > 0))
    {
      // Set the first pet in the list as default.
      if (selectedPetListItem != null)
      {
        selectedPetListItem.IsSelected = false;
      }

      Transform child = petList.listGrid.transform.GetChild(0);
      selectedPetListItem = child.gameObject.GetComponent<StatItemListItem>();
      selectedPetListItem.IsSelected = true;

      petItemId = selectedPetListItem.Item.itemId;
    }

    if (petItemId >= 0)
    {
      // Stopping earlier loads keeps a slow load from finishing after a newer selection and
      // leaving the wrong mesh behind.
      StopAllCoroutines();
      StartCoroutine(UpdatePetMesh(petItemId));
    }
    else
    {
      selectedPetListItem = null;

      // Reached when no id was given and the list has no entries, so the detail texts fall back to
      // placeholders.
      costField.text = "--";
      premiumCostField.text = "--";
      reqLevelField.text = "--";
      effectDescription.text = string.Empty;
    }
  }
  
  private IEnumerator UpdatePetMesh(int petItemId)
  {
    // Verify pet mesh is unchanged.
    if (displayedPetItemId == petItemId)
    {
      // This early return skips the UpdateBuyButton call at the end of the coroutine.
      if (buyButton != null)
      {
        buyButton.interactable = false;
      }
      yield break;
    }

    CleanupPet();
    
    // Find item.
    LootItem item = LootItem.GetItemById(petItemId);
    if (item != null)
    {
      item.LoadResource();
      // Waits until the resource has loaded before prefabObj is read.
      yield return StartCoroutine(item.WaitForResource());

      // Load prefab.
      if (item.prefabObj != null)
      {
        // Create mesh client-side only, no need to tell server.
        petMesh = GameObject.Instantiate(item.prefabObj);
        if (petMesh == null)
        {
          Debug.LogError(string.Format("MenuPets.UpdatePetMesh() failed to load the mesh prefab: '{0}'.", item.prefab));
          yield break;
        }

        StatItemJaltaria statItem = petMesh.GetComponent<StatItemJaltaria>();
        // The StatItemJaltaria on the prefab needs its LootItem before prices and tooltips are read
        // from it below.
        statItem.LootItem = item;

        costField.text = LocalizationManager.Instance.FormatNumber(statItem.gamePrice.IntValue);
        premiumCostField.text = LocalizationManager.Instance.FormatNumber(statItem.premiumPrice.IntValue);

        ToolTipManager.PopulateRequiredLevelField(reqLevelField, statItem);
        ToolTipManager.PopulateFreeFormDescription(effectDescription, statItem);

        // Attach directly to prop node.
        PetController petController = petMesh.GetComponent<PetController>();
        petController.InitWithAttachment(false);
        petMesh.transform.parent = petMeshLocationMarker;
        // Offset, rotation and scale come from the pet's PetController and apply in the marker's
        // local space, which is why parenting happens first.
        petMesh.transform.localPosition = petController.meshMenuOffset;
        petMesh.transform.localRotation = Quaternion.Euler(petController.meshMenuRotation);
        petMesh.transform.localScale = petController.meshMenuScale;

        // Recorded only after a mesh is built, so a failed load does not mark the pet as
        // displayed.
        displayedPetItemId = petItemId;
        petMeshLocationMarker.gameObject.SetActive(IsShown);
      }
    }

    UpdateBuyButton();
  }

  public void HandleBuyPetClick()
  {
    StatItemJaltaria item = InventoryManager.GetItemById(displayedPetItemId);
    if (StoreManager.Instance.CanPurchaseItem(item))
    {
      // Kept in a field because the confirm callback runs later and buys whatever item this holds.
      purchasingItem = item;

      MenuUIManager.Instance.ShowYesNoBox(LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_sure_purchase_single", string.Empty, purchasingItem.LootItem.name),
              OnStoreItemPurchaseConfirm,
              OnStoreItemPurchaseCancel);
    }
  }
  
  private void OnStoreItemPurchaseConfirm()
  {
    StoreManager.Instance.PurchaseItem(purchasingItem);
  }

  private void OnStoreItemPurchaseCancel()
  {
  }

  protected StatItemJaltaria purchasingItem;

  public void HandleItemPurchased(StatItemJaltaria item)
  {
    // Purchases of non-pet items are ignored; a bought pet is equipped and a list refresh is
    // flagged.
    if (EquipableJaltaria.IsEquipableOfType(item.LootItem.id, EquipableType.PET))
    {
      EquipPet(item.LootItem.id);
      UpdateDisplays();
      UpdateBuyButton();
    }
  }

  #endregion
}
