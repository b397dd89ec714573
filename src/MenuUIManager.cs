using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Initializes the menus, owns the shared message boxes and screen buttons, and hides or shows the
/// player as menus and windows open and close.
/// </summary>
public class MenuUIManager : MonoBehaviour
{
  #region Variables

  // PREFERENCES 
  public List<MenuUIBase> menusToInit;
  public static Dictionary<string, string> uiVarStore;

  public Button equipScreenButton;
  public Button characterScreenButton;
  public Button petScreenButton;
  public Button itemStoreScreenButton;
  public Button craftingScreenButton;

  public MessageBoxUI msgBox;
  public YesNoBoxUI yesNoBox;

  protected PlayerController player;

  #region Instance
  // Instance.
  protected static MenuUIManager instance;
  public static MenuUIManager Instance
  {
    get
    {
      return instance;
    }
    private set
    {
      instance = value;
    }
  }
  #endregion
  
  protected PlayerController Player
  {
    get
    {
      if (player == null)
      {
        player = GameObject.FindObjectOfType<PlayerController>();
      }
      return player;
    }
  }

  #region Events
  public delegate void MenuUIManagerEvent();
  public static event MenuUIManagerEvent OnUpdatePreviews = delegate {};
  #endregion

  public bool StoreMode { get; set; }

  #endregion

  private void Awake()
  {
    StoreMode = false;
    // Set before InitMenus, so menus that use MenuUIManager.Instance during Init find it.
    Instance = this;

    DelayEnableCanvasGroups();
    InitMenus();
  }

  // Want to prevent clicking until account is loaded.
  private void DelayEnableCanvasGroups()
  {
    CanvasGroup[] canvasGroups = GetComponentsInChildren<CanvasGroup>();
    foreach (CanvasGroup cg in canvasGroups)
    {
      CanvasGroupCompanion companion = cg.GetComponent<CanvasGroupCompanion>();
      // Groups whose companion sets ignoreInMenuManager are skipped here and in the re-enable, so
      // their interactable state is left to them.
      if (companion == null || companion.ignoreInMenuManager == false)
      {
        cg.interactable = false;
      }
    }
    StartCoroutine(DoDelayedCanvasGroupEnable(canvasGroups));
  }

  private IEnumerator DoDelayedCanvasGroupEnable(CanvasGroup[] canvasGroups)
  {
    // A fixed half-second delay. It does not wait on the account load itself.
    yield return new WaitForSeconds(0.5f);
    foreach (CanvasGroup cg in canvasGroups)
    {
      CanvasGroupCompanion companion = cg.GetComponent<CanvasGroupCompanion>();
      if (companion == null || companion.ignoreInMenuManager == false)
      {
        cg.interactable = true;
      }
    }
  }

  private void InitMenus()
  {
    // Static, so the store survives across manager instances and is created only once.
    if (uiVarStore == null)
    {
      uiVarStore = new Dictionary<string, string>();
    }

    MenuUIBase.OnMenuUIBaseClosed -= HandleMenuClose;
    MenuUIBase.OnMenuUIBaseClosed += HandleMenuClose;
    MenuUIBase.OnMenuUIBaseOpened -= HandleMenuOpen;
    MenuUIBase.OnMenuUIBaseOpened += HandleMenuOpen;

    BaseWindow.OnBaseWindowClosed -= HandleBaseWindowClose;
    BaseWindow.OnBaseWindowClosed += HandleBaseWindowClose;
    BaseWindow.OnBaseWindowOpened -= HandleBaseWindowOpen;
    BaseWindow.OnBaseWindowOpened += HandleBaseWindowOpen;
    BaseWindow.OnBaseWindowActive -= HandleBaseWindowActivated;
    BaseWindow.OnBaseWindowActive += HandleBaseWindowActivated;


    
    if (menusToInit != null)
    {
      // Initialize all MenuUIBases.
      foreach (MenuUIBase mnuUIBase in menusToInit)
      { 
        if(mnuUIBase != null)
        {
          mnuUIBase.Init();
        }
      }
    }

    if (equipScreenButton != null)
    {
      equipScreenButton.interactable = false;
      // Runs only inside the equipScreenButton check, so craftingScreenButton must be assigned
      // whenever equipScreenButton is.
      craftingScreenButton.gameObject.SetActive(false);
    }

    if (AccountManager.Instance != null)
    {
      AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
    }
  }

  #region Tutorial and Transitions
  // Returns the bitFlag + the Equip menu (if accessible) + Character menu (if accessible)
  public ulong ToBitFlag()
  {
    // For example, an interactable equip button plus an active pet button gives SHOW_EQUIP_BITFLAG
    // | SHOW_PET_BITFLAG.
    ulong bitFlag = 0;
  
    if (equipScreenButton.interactable == true)
    {
      bitFlag |= TutorialManager.SHOW_EQUIP_BITFLAG;
    }

    if (characterScreenButton.gameObject.activeSelf)
    {
      bitFlag |= TutorialManager.SHOW_CHARACTERS_BITFLAG;
    }

    if (petScreenButton.gameObject.activeSelf)
    {
      bitFlag |= TutorialManager.SHOW_PET_BITFLAG;
    }

    if (craftingScreenButton.gameObject.activeSelf)
    {
      bitFlag |= TutorialManager.SHOW_CRAFTING_BITFLAG;
    }

    return bitFlag;
  }
  
  public void FromTutorialJSON(JSONObject menuJson)
  {
  }
  
  public JSONObject ToTutorialJSON()
  {
    // The flags are written as their decimal string.
    return new JSONObject(ToBitFlag().ToString(), false);
  }
  #endregion
  
  // Initializes menu to show / hide buttons properly based on player items.
  public void OnAccountLoaded()
  {
    if (equipScreenButton != null)
    {
      int[] initEquipIds = CharacterManager.GetCharacterMetaById(0).tier1DefaultEquippedIds;
      // The tutorial flags force the buttons on even when the account has no matching item.
      equipScreenButton.interactable = TutorialManager.showEquip || AccountManager.Instance.HasItemOfType(LootItem.ItemType.EQUIPABLE, LootItem.Rarity.UNKNOWN, EquipableType.NONE, initEquipIds);
      craftingScreenButton.gameObject.SetActive(TutorialManager.showCrafting || AccountManager.Instance.HasItemOfType(LootItem.ItemType.BLUEPRINT, LootItem.Rarity.UNKNOWN, EquipableType.NONE, initEquipIds));
    }

    // Check if any character is not represented on the player model...
    if (Player != null && CharacterManager.Instance != null && GameManager.Instance == null) // Don't check if we are in gameplay
    {
      Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter);
    }
  }
  
  private void OnDestroy()
  {
    MenuUIBase.OnMenuUIBaseClosed -= HandleMenuClose;
    MenuUIBase.OnMenuUIBaseOpened -= HandleMenuOpen;

    BaseWindow.OnBaseWindowClosed -= HandleBaseWindowClose;
    BaseWindow.OnBaseWindowOpened -= HandleBaseWindowOpen;
    BaseWindow.OnBaseWindowActive -= HandleBaseWindowActivated;

    if (AccountManager.Instance != null)
    {
      AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
    }
    if (instance == this)
    {
      instance = null;
    }
  }

  #region Callbacks

  protected void HandleBaseWindowOpen(BaseWindow win)
  {
    GoogleAnalyticsJaltaria.LogScreen(win.name);
  }
  
  protected void HandleBaseWindowActivated(BaseWindow win)
  {
    if(win != null)
    {
      if (win.HidePlayerOnOpen && Player != null)
      {
        Player.IsVisible = false;
      }
    }
  }

  protected void HandleBaseWindowClose(BaseWindow win)
  {
    if (Player != null && CharacterManager.Instance != null && GameManager.Instance == null)
    {
      // Check if any character is not represented on the player model...
      bool characterChanged = Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter);
      
      // Otherwise we would hide the player after the user equips an item.
      if (characterChanged == false && UIStateManager.Instance.IsAnyWindowOpen() == false)
      {
        Player.IsVisible = true;
      }
    }
  }
  
  protected void HandleMenuOpen(MenuUIBase mnu)
  {
    // Have to verify Player is non-null for unit testing purposes.
    if (Player != null)
    {
      // The player is hidden on every menu open. HandleMenuClose shows it again only once the
      // stack is empty.
      Player.IsVisible = false;
    }
    GoogleAnalyticsJaltaria.LogScreen(mnu.name);
  }
  
  protected void HandleMenuClose(MenuUIBase mnu)
  {
    // Before the account has loaded no character is selected yet (the name prompt closes then).
    if (Player != null && CharacterManager.Instance != null && GameManager.Instance == null
        && AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
    {
      // Check if any character is not represented on the player model...
      bool characterChanged = Player.CheckUpdateCharacter(CharacterManager.Instance.SelectedCharacter);

      // Otherwise we would hide the player after the user equips an item.
      if (characterChanged == false && MenuUIBase.openMenuStack.Count <= 0)
      {
        Player.IsVisible = true;
      }
    }
  }

  #endregion

  #region Common Functions

  public void ShowMsgBox(string msg, MsgBoxCallback okCB = null, bool errorStyle = false)
  {
    if (msgBox != null)
    {
      msgBox.Display(msg, okCB, errorStyle);
    }
  }

  public void ShowYesNoBox(string msg, MsgBoxCallback yesCB, MsgBoxCallback noCB = null)
  {
    if (yesNoBox != null)
    {
      yesNoBox.Display(msg, yesCB, noCB);
    }
  }

  // Returns whether or not the MessagePopup is active or not.
  public bool IsMessagePopupActive()
  {
    return (msgBox != null && msgBox.gameObject.activeInHierarchy) || (yesNoBox != null && yesNoBox.gameObject.activeInHierarchy);
  }

  // Returns whether or not a touch over the ui menus indicate that PlayerControllers
  // Should ignore the event.
  public bool ShouldPlayerControllerIgnoreTouch(Vector3 touchPos)
  {
    // NOTE: touchPos not currently used in IsTouchOverUIElement.
    // If player is on a movement node, ignore touch.
    // Otherwise return IsTouchOverUIElement
    return Player.ControllingMovementNode != null || IsTouchOverUIElement(touchPos) || !MenuUIBase.RootMenuAcceptsSwipes();
  }

  public bool ShouldPlayerControllerIgnoreSwipe(Vector3 swipeDirection)
  {
    // A swipe outside the UI on a swipe-accepting root is passed on to the player. With no 3D menu
    // current it closes every menu first; a current 3D menu closes its own pages only if the swipe
    // moves to another menu, so a swipe it declines leaves its page open.
    if (MenuUIBase.RootMenuAcceptsSwipes())
    {
      // NOTE: See note above for IsTouchOverUIElement's optional parameter touchPos usage.
      if (IsTouchOverUIElement() == false)
      {
        if (MenuManager.Instance == null || MenuManager.Instance.CurrentMenu == null)
        {
          MenuUIBase.CloseMenuStack();
        }
        return false;
      }
    }
    return true;
  }

  // Returns whether or not the input is over a UI element. Ignores optional touchPos parameter.
  public static bool IsTouchOverUIElement(Vector3? touchPos = null)
  {
    // Only the first touch is tested. With no touches this returns false without touching
    // EventSystem.current.
    return ((Input.touchCount > 0) && EventSystem.current.IsPointerOverGameObject(Input.touches[0].fingerId));
  }

  // Refresh's all the pets, effects, wallpaper and toolbar items in the preview UI
  public void RefreshPreviews()
  {
    // The event starts with an empty delegate, so this is a no-op when nothing is subscribed.
    OnUpdatePreviews(); 
  }

  #endregion
}
