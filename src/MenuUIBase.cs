using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for stacked menus. openMenuStack is shared by all menus: the last entry is the top, and
/// entry 0 is the root.
/// </summary>
public class MenuUIBase : MonoBehaviour
{
  #region Members + Getters & Setters

  #region Constants

  public const string ClickSoundPrefabPath = "UI/ClickSound";
  
  #endregion
  
  // Menu States.
  private bool isOpen;
  public bool IsOpen { get { return isOpen; } }

  private bool isShown;
  public bool IsShown { get { return isShown; } }

  // Whether tooltips shown by this menu should be modal (only interactive with tooltips).
  public virtual bool AreToolTipsModal { get { return false; } }

  // Menu Stack.
  public static List<MenuUIBase> openMenuStack = new List<MenuUIBase>();
  
  // Close only one instance of the same menu.
  public virtual bool SingleInstanceOnly { get { return false; } }

  // If the issuer of this menu needs to be visible
  public virtual bool ShouldHideHUD { get { return false; } }

  public virtual bool IsAllowedBeforeLogin { get { return false; } }

  public virtual bool MenuAcceptsSwipes { get { return false; } }

  protected static void push(MenuUIBase mnu)
  {
    if (openMenuStack != null)
    {
      openMenuStack.Add(mnu);
    }
  }

  protected static void pop()
  {
    if ((openMenuStack != null) && (openMenuStack.Count > 0))
    {
      openMenuStack.RemoveAt(openMenuStack.Count - 1);
    }
  }

  protected static MenuUIBase peek()
  {
    if ((openMenuStack != null) && (openMenuStack.Count > 0))
    {
      return openMenuStack[openMenuStack.Count - 1];
    }

    return null;
  }
  #endregion
  
  // CLOSE THIS MENU - BUT ONLY IF IT'S CURRENTLY OPEN!
  public static void Close(MenuUIBase menu)
  {
    // Removes the menu from any position in the stack and raises no close event. The instance
    // Close only acts on the top menu and does notify.
    if (openMenuStack.Contains(menu))
    {
      menu.isOpen = false;
      menu.isShown = false;
      menu.gameObject.SetActive(false);

      openMenuStack.Remove(menu);
    }
  }

  // SOUND
  protected static SoundCue clickSoundPrefab = null;
  public static SoundCue ClickSoundPrefab
  {
    get
    {
      if (clickSoundPrefab == null)
      {
        clickSoundPrefab = Resources.Load<SoundCue>(ClickSoundPrefabPath);
      }

      return clickSoundPrefab;
    }
  }


  // DELEGATES.
  #region Events

  public delegate void MenuUIBaseEvent(MenuUIBase mnu);
  
  /// <summary>
  /// Each event starts with an empty delegate, so raising it with no subscribers does not throw.
  /// </summary>
  public static event MenuUIBaseEvent OnMenuUIBaseOpened = delegate {};

  public static event MenuUIBaseEvent OnMenuUIBaseClosed = delegate {};

  public static event MenuUIBaseEvent OnStackClear = delegate {};

  public static event MenuUIBaseEvent OnMenuUIBaseShow = delegate {};

  public static event MenuUIBaseEvent OnMenuUIBaseHide = delegate {};

  public static event MenuUIBaseEvent OnMenuUIBaseTutorialStep = delegate {};
  #endregion
  
  // METHODS.
  #region Common Methods
  
  // Init is called whenever the menu is initialized (ie on app startup)
  public virtual void Init()
  {
    // Unsubscribing before subscribing keeps repeated Init calls from registering the handlers
    // twice.
    OnMenuUIBaseOpened -= HandleOnMenuUIBaseOpened;
    OnMenuUIBaseOpened += HandleOnMenuUIBaseOpened;
    OnMenuUIBaseClosed -= HandleOnMenuUIBaseClosed;
    OnMenuUIBaseClosed += HandleOnMenuUIBaseClosed;
    OnStackClear -= HandleOnStackClear;
    OnStackClear += HandleOnStackClear;

    // Verify a menu that is initialized is hidden...
    //  NOTE: Needed for Feedback UI due to the fact that
    //        its starting state is set to shown...
    Hide();
  }

  // OnDestroy is called when the app is shutting down.
  protected virtual void OnDestroy()
  {
    OnMenuUIBaseOpened -= HandleOnMenuUIBaseOpened;
    OnMenuUIBaseClosed -= HandleOnMenuUIBaseClosed;
    OnStackClear -= HandleOnStackClear;

    // Clears the shared stack for every menu, not only this menu's entry.
    openMenuStack.Clear();
  }


  // HandleOnMenuUIBaseOpened is called when another menu is opened.
  //    Since this menu is not the one that was opened, hide it if it is shown.
  protected virtual void HandleOnMenuUIBaseOpened(MenuUIBase mnu)
  {
    // Another menu opening hides this one but leaves it on the stack, so it can show again later.
    if ((mnu != this) && (isShown))
    {
      Hide();
    }
  }

  // HandleOnMenuUIBaseClosed is called when another menu is closed.
  //    Show this menu if the closed one is not the one issued by this menu
  //    AND if this menu is the first to show when the stack is cleared.
  protected virtual void HandleOnMenuUIBaseClosed(MenuUIBase mnu)
  {
    // After another menu closes, only the menu now on top shows itself again.
    if ((mnu != this) && (openMenuStack.Count > 0) && (MenuUIBase.peek() == this))
    {
      if (!isShown)
      {
        Show();
      }
    }
  }

  // Open sets the appropriate menu states and informs delegates.
  public virtual void Open()
  {
    // Only open if this menu is allowed before login or an account is logged in.
    if (IsAllowedBeforeLogin || AccountManager.Instance.AccountID != 0L)
    {
      // If singleInstance == true, close all instances of this menu.
      if (SingleInstanceOnly)
      {
        // Drops earlier entries of this menu, so after the push it sits on the stack once, at the
        // top.
        openMenuStack.RemoveAll(delegate(MenuUIBase m) { return m == this; });
      }

      // Clear Player touch on menu open.
      if (MenuManager.Instance && MenuManager.Instance.Player)
      {
        MenuManager.Instance.Player.CancelSuperJetpack();
        MenuManager.Instance.Player.ClearTouch();
      }
      
      // Pushed before OnMenuUIBaseOpened is raised, so handlers see this menu on top while the
      // others hide themselves.
      push(this);
      
      isOpen = true;
      OnMenuUIBaseOpened(this);
      Show();

      InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.MAIN_MENU_CLICK, gameObject.name);
    }
  }

  // Show sets the appropriate menu state.
  public virtual void Show()
  {
    isShown = true;
    gameObject.SetActive(true);
    OnMenuUIBaseShow(this);
  }

  // Hide sets the appropriate menu state.
  public virtual void Hide()
  {
    isShown = false;
    gameObject.SetActive(false);
    OnMenuUIBaseHide(this);
  }

  // Close() closes the ui and informs delegates if it is "open"
  //    (is at the top of the stack).
  public virtual void Close()
  {
    // Only the top menu closes. Calling this on a lower menu does nothing.
    if ((openMenuStack.Count > 0) && (MenuUIBase.peek() == this))
    {
      // Popped before OnMenuUIBaseClosed is raised, so peek in the handlers finds the menu
      // beneath, which then shows.
      MenuUIBase.pop();
      isOpen = false;

      Hide();
      OnMenuUIBaseClosed(this);
    }
  }

  // Toggles this menu to be shown and "open" (at the top of the stack).
  public virtual void ToggleActive()
  {
    if (isOpen)
    {
      Close();
    }
    else
    {
      Open();
    }
  }


  // Returns whether or not the currently showing menu (root menu) accepts swipes
  public static bool RootMenuAcceptsSwipes()
  {
    // If openMenuStack is not empty, return result of root menu's MenuAcceptsSwipes.
    if (openMenuStack.Count > 0)
    {
      // Asks the bottom entry (the root), not the menu currently on top.
      return openMenuStack[0].MenuAcceptsSwipes;
    }
    // otherwise, check for a current menu, if it exists, then return false for the accept swipes check
    else if (MenuManager.Instance != null && MenuManager.Instance.CurrentMenu != null)
    {
      return false;
    }
    // check for a window, that would block swipes as well
    else if (UIStateManager.Instance != null && UIStateManager.Instance.IsAnyWindowOpen())
    {
      return false;
    }
    
    // otherwise return true
    return true;
  }

  // Calls close on each menu in the stack (call Pop).
  public static void CloseMenuStack()
  {
    // Works on a reversed copy because Close pops from the live list. Closing top-down keeps each
    // menu on top when its turn comes; otherwise Close would skip it.
    List<MenuUIBase> openMenusTemp = new List<MenuUIBase>();

    // Add all menus in menuStack to temp list.
    foreach (MenuUIBase menu in openMenuStack)
    {
      openMenusTemp.Add(menu);
    }

    // Reverse temp order (pop order).
    openMenusTemp.Reverse();

    // Pop all elements off menu stack verifying each one is closed.
    foreach (MenuUIBase menu in openMenusTemp)
    {
      menu.Close();
    }
  }

  // Does not call close on each menu in the stack, (just removes everything).
  public static void ClearMenuStack()
  {
    if (openMenuStack != null)
    {
      openMenuStack.Clear();
    }

    // The stack is emptied without calling Close, so isOpen and isShown keep their values.
    // Subscribers are notified with a null menu.
    OnStackClear(null);
  }

  protected virtual void HandleOnStackClear(MenuUIBase mnu)
  {
    OnDestroy();
  }

  protected void TutorialAlert()
  {
    OnMenuUIBaseTutorialStep(this);
  }
  #endregion
}
