/*
 * Base component for a UI window that a factory builds for one scene's window stack. Init stores
 * the stack entry and the factory, copies persistsSceneFlip onto the entry, spawns one widget per
 * slot and raises the static opened event. After that the factory drives the window through its
 * activate, shown, hidden and deactivate hooks as the stack changes. Closing does not destroy the
 * window directly: it pops the scene's stack through UIStateManager, and the factory's pop
 * handling tears the instance down. A hidden window switches off its enabled child Graphics and
 * remembers them, so the next shown call turns exactly those back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseWindow : MonoBehaviour
{
    /// <summary>
    /// Each slot supplies a widget key and a rect; SpawnWidgets keeps only the widgets whose spawn
    /// returns non-null.
    /// </summary>
    public WidgetFrame[] widgetSlots;
    public bool isFullscreen = false;
    public bool useTransitions = false;
    /// <summary>
    /// Copied onto the stack entry in Init, but only outside editor mode.
    /// </summary>
    public bool persistsSceneFlip = false;
    /// <summary>
    /// Read through the factory's AnyWindowInSceneHidesTopHUD, so one recorded window with this set
    /// is enough to keep the top HUD hidden for the whole scene.
    /// </summary>
    public bool doesHideTopHUD = false;
    /// <summary>
    /// When null, the factory falls back to an Animator on the window's root object.
    /// </summary>
    public Animator transitionController = null;

    /// <summary>
    /// Played by the factory only when useTransitions is true and the Animator it finds is enabled.
    /// </summary>
    public string transitionINAnimName = "StandardUISlideAndFadeIN";
    public string transitionOUTAnimName = "StandardUISlideAndFadeOUT";

    /// <summary>
    /// Holds the Graphics this window switched off in OnWindowHidden; OnWindowShown re-enables them
    /// and clears the list, so graphics that were already off before hiding stay off.
    /// </summary>
    protected List<UnityEngine.UI.Graphic> disabledChildObjects = new List<UnityEngine.UI.Graphic>();
    protected List<BaseWidget> widgets;
    protected BaseWindowFactory factory;
    protected WindowStackEntry window;
    /// <summary>
    /// Set in OnWindowActivate and cleared in OnWindowDeactivate; the Escape handler ignores input
    /// while it is false, which covers the whole incoming transition.
    /// </summary>
    protected bool windowIsReady = false;

    public static event BaseWindowEvent OnBaseWindowOpened;

    public static event BaseWindowEvent OnBaseWindowClosed;

    public static event BaseWindowEvent OnBaseWindowTutorialStep;

    public static event BaseWindowEvent OnBaseWindowActive;

    public static event BaseWindow.WindowEventTopHUD OnShowTopHUD;

    public bool WindowIsReady
    {
        get
        {
            return windowIsReady;
        }
    }

    public virtual bool HidePlayerOnOpen
    {
        get { return true; }
    }

    public delegate void BaseWindowEvent(BaseWindow win);
    public delegate void WindowEventTopHUD(bool show);

    public string GetWindowKey()
    {
        if (window != null)
        {
            return window.windowKey;
        }

        // Null before Init, or when Init ran in editor mode.
        return null;
    }

    public void OpenOther(string windowKey)
    {
        // Pushes onto this window's own scene stack, so factory must already be set, which Init
        // does only outside editor mode.
        UIStateManager.Instance.PushWindow(factory.sceneKey, windowKey);
    }

    /// <summary>
    /// The null check keeps the existing widget list if Init runs more than once. In editor mode no
    /// entry or factory is stored and no widgets spawn, so methods that guard on factory or window
    /// do nothing; the opened event still fires in both modes.
    /// </summary>
    public virtual void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        if (widgets == null)
        {
            widgets = new List<BaseWidget>();
        }

        if (!editorMode)
        {
            window = w;
            window.persistsSceneFlip = persistsSceneFlip;
            this.factory = f;
            this.SpawnWidgets(this.factory.sceneKey);
        }

        if (BaseWindow.OnBaseWindowOpened != null)
        {
            BaseWindow.OnBaseWindowOpened(this);
        }
    }

    /// <summary>
    /// Acts on Escape key-up only when this window is ready and on top of its scene stack, with no
    /// message popup and no tutorial running, so a single press closes only the topmost window.
    /// </summary>
    public virtual void OnGUI()
    {
        if (Event.current.type == UnityEngine.EventType.KeyUp)
        {
            if (Event.current.keyCode == KeyCode.Escape)
            {
                // Back button
                if (this.windowIsReady && this.IsTopWindow())
                {
                    if ( !MenuUIManager.Instance.IsMessagePopupActive() && !TutorialManager.IsInTutorial() ) { 
                        this.OnBackButton();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Default back behaviour is simply to close; subclasses override this to change it.
    /// </summary>
    public virtual void OnBackButton()
    {
        this.OnClose();
    }

    /// <summary>
    /// PopWindow receives only the scene key, not this window's entry; the factory's pop handler
    /// then hides and destroys the instance. The closed event fires even when factory is null.
    /// </summary>
    public virtual void OnClose()
    {
        if (this.factory != null)
        {
            UIStateManager.Instance.PopWindow(this.factory.sceneKey);
        }

        if (BaseWindow.OnBaseWindowClosed != null)
        {
            BaseWindow.OnBaseWindowClosed(this);
        }
    }

    /// <summary>
    /// Unity calls this when the object is destroyed, for example by the factory's WindowOFF.
    /// </summary>
    protected virtual void OnDestroy()
    {
        this.Cleanup();
    }

    /// <summary>
    /// Does nothing while widgets is null, that is before Init. Clearing first means repeated calls
    /// don't accumulate references.
    /// </summary>
    public void SpawnWidgets(string sceneKey)
    {
        if (this.widgets != null)
        {
            this.widgets.Clear();

            for (int i = 0; i < widgetSlots.Length; ++i)
            {
                WidgetFrame frame = widgetSlots[i];
                BaseWidget newWidget = WidgetDB.SpawnWidget(frame.widgetKey, frame.rect, this, sceneKey);
                if (newWidget != null)
                {
                    this.widgets.Add(newWidget);
                }
            }
        }
    }

    public virtual void HandleAccountReload( string sceneKey ) {
        this.UpdateDisplay(sceneKey);
    }

    /// <summary>
    /// Reads the scene's UI state once and passes the same dictionary to every widget; if
    /// UIStateManager has no instance, every widget receives null.
    /// </summary>
    public virtual void UpdateDisplay( string sceneKey ) {
        UpdateTopHUD();

        Dictionary<string, string> frozenState = null;
        if (UIStateManager.Instance != null)
        {
            frozenState = UIStateManager.Instance.GetCurrentUIState(sceneKey);
        }

        foreach (BaseWidget widget in widgets)
        {
            widget.UpdateDisplay(frozenState);
        }
    }

    /// <summary>
    /// Stops animators on inactive children too (includeInactive is true) before destroying the
    /// widget objects; each widget is null-checked because Unity may already have destroyed it.
    /// </summary>
    public void Cleanup()
    {
        List<Animator> everyAnimator = new List<Animator>();
        this.gameObject.GetComponentsInChildren<Animator>( true, everyAnimator );
        foreach ( Animator anim in everyAnimator ) {
            anim.Stop();
        }

        if (this.widgets != null)
        {
            foreach (BaseWidget widget in widgets)
            {
                if ( widget != null && widget.gameObject != null ) {
                    Destroy(widget.gameObject);
                }
            }

            this.widgets.Clear();
        }
    }

    /// <summary>
    /// Variables live on the stack entry; before Init this call does nothing.
    /// </summary>
    public void PushVar(string key, string val)
    {
        if (window != null)
        {
            window.PushVar(key, val);
        }
    }

    public void PopVar(string key)
    {
        if (window != null)
        {
            window.PopVar(key);
        }
    }

    /// <summary>
    /// Refreshes only once a factory is set, because it needs the factory's scene key.
    /// </summary>
    public void ForceRefresh()
    {
        if (this.factory != null)
        {
            this.UpdateDisplay(this.factory.sceneKey);
        }
    }

    /// <summary>
    /// Protected so subclasses can announce tutorial progress through the static event.
    /// </summary>
    protected void TutorialAlert()
    {
        if (BaseWindow.OnBaseWindowTutorialStep != null)
        {
            BaseWindow.OnBaseWindowTutorialStep(this);
        }
    }

    /// <summary>
    /// Compares stack entry references, so a different entry with the same key doesn't count as
    /// this window; returns false when there is no factory.
    /// </summary>
    public bool IsTopWindow()
    {
        if (this.factory != null)
        {
            WindowStackEntry top = UIStateManager.Instance.PeekWindow(this.factory.sceneKey);
            return top == this.window;
        }

        return false;
    }

    public virtual void OnWindowActivate()
    {
        windowIsReady = true;

        if (BaseWindow.OnBaseWindowActive != null)
        {
            BaseWindow.OnBaseWindowActive(this);
        }
    }

    public virtual void OnWindowDeactivate()
    {
        windowIsReady = false;
    }

    /// <summary>
    /// except lets a window that is being hidden leave itself out of the check. Example: the top
    /// window has doesHideTopHUD set and is popped; OnWindowHidden calls UpdateTopHUD(this), and if
    /// no other recorded window hides the HUD, OnShowTopHUD(true) fires.
    /// </summary>
    public virtual void UpdateTopHUD( BaseWindow except = null)
    {
        if (this.factory.AnyWindowInSceneHidesTopHUD(except))
        {
            if (BaseWindow.OnShowTopHUD != null)
            {
                BaseWindow.OnShowTopHUD(false);
            }
        }
        else
        {
            if (BaseWindow.OnShowTopHUD != null)
            {
                BaseWindow.OnShowTopHUD(true);
            }
        }
    }

    /// <summary>
    /// The menu HUD is hidden whenever any recorded window in the scene is fullscreen, including
    /// windows below the top one.
    /// </summary>
    public virtual void OnWindowShown()
    {
        if (this.factory.AnyWindowInSceneIsFullscreen())
        {
            SimpleMenuHUDController.HideHUD();
        }
        else
        {
            SimpleMenuHUDController.ShowHUD();
        }

        foreach (Graphic go in disabledChildObjects )
        {
            if ( go != null && go.gameObject != null ) {
                go.enabled = true;
            }
        }

        disabledChildObjects.Clear();
    }

    /// <summary>
    /// Runs at the start of a pop, before the outgoing transition, so the HUD is shown; the
    /// revealed window's OnWindowShown then hides it again if a fullscreen window remains.
    /// </summary>
    public virtual void OnWindowWillBeHidden()
    {
        SimpleMenuHUDController.ShowHUD();
    }

    /// <summary>
    /// Disables components instead of deactivating objects, so scripts keep running. Graphics on
    /// inactive objects are not returned, and only graphics that are enabled now are recorded, so
    /// OnWindowShown restores the previous state and nothing more.
    /// </summary>
    public virtual void OnWindowHidden()
    {
        UnityEngine.UI.Graphic[] graphics = this.GetComponentsInChildren<UnityEngine.UI.Graphic>();
        foreach( UnityEngine.UI.Graphic graphic in graphics ) {
            if ( graphic.enabled ) {
                this.disabledChildObjects.Add(graphic);
                graphic.enabled = false;
            }
        }

        
        UpdateTopHUD(this);
    }

    /// <summary>
    /// Empty hook that the factory calls after the instance is parented and recorded but before any
    /// transition begins.
    /// </summary>
    public virtual void OnWindowPostInit()
    {

    }
}
