/*
 * Turns a scene's window stack events into live window objects. Start registers the account-load
 * callback and the push and pop handlers, tells UIStateManager the scene has loaded, and starts a
 * coroutine. That coroutine waits for the player and its three jetpacks, then lets push events
 * through and asks UIStateManager to reopen the stack. A push loads the window prefab from its
 * WindowDB path, initialises it, records it and either plays the incoming transition or activates
 * it at once; a pop shows the window below first, then hides and destroys the outgoing one.
 * windowInstances is the shared record that every scene-wide query reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseWindowFactory : MonoBehaviour
{
    /// <summary>
    /// Compared with the scene key carried by each stack event; events for other scenes are
    /// ignored.
    /// </summary>
    public string sceneKey;
    /// <summary>
    /// Parent for new window instances; when null, they go under the factory's own transform.
    /// </summary>
    public RectTransform windowParent;

    /// <summary>
    /// Keyed by stack entry reference; holds every live window for this scene, including windows
    /// still mid-transition.
    /// </summary>
    protected Dictionary<WindowStackEntry, GameObject> windowInstances;
    /// <summary>
    /// While false, push events create nothing; it becomes true just before the stack is reopened.
    /// </summary>
    protected bool factoryFinishedStart = false;

    private void Start()
    {
        this.factoryFinishedStart = false;
        AccountManager.Instance.AddAccountLoadedCallback(this.OnAccountLoaded, true);

        this.windowInstances = new Dictionary<WindowStackEntry, GameObject>();
        // Removing before adding ensures this instance is subscribed once to each static event.
        SceneWindowStack.OnPushWindow -= this.HandleScenePushWindow;
        SceneWindowStack.OnPopWindow -= this.HandleScenePopWindow;
        SceneWindowStack.OnPushWindow += this.HandleScenePushWindow;
        SceneWindowStack.OnPopWindow += this.HandleScenePopWindow;

        UIStateManager.Instance.HandleOnSceneLoaded(this.sceneKey);

        StartCoroutine(ReopenSceneWindowStack());
    }

    /// <summary>
    /// Polls once per frame. It takes MenuManager's player and falls back to GameManager only when
    /// MenuManager has no instance.
    /// </summary>
    public IEnumerator ReopenSceneWindowStack()
    {
        // Wait until the player exists before reopening the stack.
        PlayerController player = null;
        while (player == null)
        {
            if (MenuManager.Instance != null)
            {
                player = MenuManager.Instance.Player;
            }
            else if (GameManager.Instance != null)
            {
                player = GameManager.Instance.Player;
            }

            if (player == null)
            {
                yield return null;
            }
        }

        // Wait until the player's jetpacks are non-null before reopening the stack
        while (player.JetPackBasic == null || player.JetPackSuper == null || player.JetPackSword == null)
        {
            yield return null;
        }

        // The flag is set before reopening so that the pushes raised by reopening are handled
        // rather than dropped.
        factoryFinishedStart = true;
        UIStateManager.Instance.ReopenSceneWindowStack(this.sceneKey);
    }

    public void HandleScenePushWindow(WindowStackEntry win, WindowStackEntry top, string sKey)
    {
        // Any push that arrives before the player is ready creates no window here.
        if (!this.factoryFinishedStart) return;

        if (sKey == this.sceneKey)
        {
            string path = WindowDB.GetWindowPrefabPath(win.windowKey);
            // A null or empty path logs an error and creates nothing.
            if (path != null && path != string.Empty)
            {
                UnityEngine.Object prefabRes = Resources.Load(path, typeof(GameObject));
                GameObject newInstance = GameObject.Instantiate(prefabRes) as GameObject;
                BaseWindow baseWin = newInstance.GetComponent<BaseWindow>();

                if (baseWin != null)
                {
                    // Init runs before parenting, so the widgets spawn and the opened event fires
                    // while the instance is still at the scene root.
                    baseWin.Init(this, win);
                    if (windowParent != null)
                    {
                        // Passing false keeps the prefab's local layout relative to the new parent
                        // instead of preserving its world position.
                        newInstance.transform.SetParent(windowParent.gameObject.transform, false);
                    }
                    else
                    {
                        newInstance.transform.SetParent(this.gameObject.transform, false);
                    }

                    // Recorded before post-init and before the transition, so scene-wide queries
                    // and lookups of the window below already include it.
                    windowInstances[win] = newInstance;

                    baseWin.OnWindowPostInit();

                    // Any Animator routes the window through the coroutine, even when
                    // useTransitions is false. In that case the coroutine has nothing to yield,
                    // finishes in this same frame, and only adds the CanvasGroup toggling.
                    Animator animController = (baseWin.transitionController != null) ? baseWin.transitionController : newInstance.GetComponent<Animator>();
                    if (animController != null)
                    {
                        StartCoroutine(WindowTransitionIN(newInstance, baseWin, win, top));
                    }
                    else
                    {
                        // Without an animator, a fullscreen window first hides the entry below it,
                        // then activates and shows itself in the same frame.
                        if (baseWin.isFullscreen)
                        {
                            NotifyWindowHidden(top);
                        }

                        this.WindowON(newInstance, baseWin);
                        baseWin.OnWindowActivate();
                        baseWin.OnWindowShown();
                    }
                }
                else
                {
                    // The instance is destroyed because it cannot be managed without a BaseWindow.
                    Debug.LogError("BaseWindowFactory::HandleScenePushWindow - Bad window created with no BaseWindow component:" + win.windowKey + " in scene:" + this.sceneKey);
                    GameObject.Destroy(newInstance);
                }
            }
            else
            {
                Debug.LogError("BaseWindowFactory::HandleScenePushWindow - could not find window definition with key:" + win.windowKey + " for scene:" + this.sceneKey);
            }
        }
    }

    /// <summary>
    /// Unlike a push, this does not wait for factoryFinishedStart; an entry with no recorded
    /// instance is ignored.
    /// </summary>
    public void HandleScenePopWindow(WindowStackEntry win, WindowStackEntry top, string sKey)
    {
        if (sKey == this.sceneKey)
        {
            GameObject instance = null;

            if (windowInstances.TryGetValue(win, out instance) && instance != null)
            {
                BaseWindow baseWin = instance.GetComponent<BaseWindow>();
                if (baseWin != null)
                {
                    baseWin.OnWindowWillBeHidden();

                    // The window below is shown before the outgoing transition starts, so it is
                    // already visible behind the animation.
                    // The outgoing entry is left out while the window below runs its shown hook.
                    windowInstances.Remove(win);
                    // Example: a fullscreen window popped over a non-fullscreen one. While the
                    // revealed window runs OnWindowShown, the outgoing entry is absent, so
                    // AnyWindowInSceneIsFullscreen returns false and the HUD is shown.
                    NotifyWindowShown(top);
                    // Re-added so the outgoing transition and WindowOFF can still find the entry
                    // and remove it.
                    windowInstances[win] = instance;

                    Animator animController = (baseWin.transitionController != null) ? baseWin.transitionController : instance.GetComponent<Animator>();
                    if (animController != null)
                    {
                        // The hidden hooks and destruction run only after the out animation ends.
                        StartCoroutine(WindowTransitionOUT(instance, baseWin, win));
                    }
                    else
                    {
                        // Order matters: hiding disables graphics and updates the top HUD without
                        // counting this window, then the window is deactivated, then it is removed
                        // and destroyed.
                        baseWin.OnWindowHidden();
                        baseWin.OnWindowDeactivate();
                        this.WindowOFF(instance, win);

                    }
                }
                else
                {
                    Debug.LogError("BaseWindowFactory::HandleScenePopWindow - Bad window created with no BaseWindow component:" + win.windowKey + " in scene:" + this.sceneKey);
                }
            }
        }
    }



    /// <summary>
    /// AccountManager is null-checked before removing the callback; the static stack events are
    /// unsubscribed in every case.
    /// </summary>
    public void OnDestroy()
    {
        if (AccountManager.Instance != null)
        {
            AccountManager.Instance.RemoveAccountLoadedCallback(this.OnAccountLoaded);
        }

        SceneWindowStack.OnPushWindow -= this.HandleScenePushWindow;
        SceneWindowStack.OnPopWindow -= this.HandleScenePopWindow;
    }

    // "Opens" a window by activating its game object and having it update its display
    protected void WindowON(GameObject instance, BaseWindow baseWin)
    {
        // The object is activated before UpdateDisplay, so widgets refresh while they are active.
        instance.SetActive(true);
        baseWin.UpdateDisplay(this.sceneKey);
    }

    // "Closes" a window by removing it from the managed library and destroying the game object
    protected void WindowOFF(GameObject instance, WindowStackEntry win)
    {
        // Removed from the record first, so scene-wide queries stop counting this window.
        windowInstances.Remove(win);
        if (instance != null)
        {
            // Deactivating hides the window immediately, whereas Destroy takes effect only at the
            // end of the frame.
            instance.SetActive(false);
            GameObject.Destroy(instance);
            instance = null;
        }
    }

    /// <summary>
    /// The window is shown and refreshed at once, but its CanvasGroup blocks input until the
    /// animation ends. The entry below is hidden and this window activated only afterwards, so
    /// Escape stays ignored and the window below stays visible behind the animation.
    /// </summary>
    public IEnumerator WindowTransitionIN(GameObject instance, BaseWindow baseWin, WindowStackEntry win, WindowStackEntry top)
    {
        this.WindowON(instance, baseWin);

        Animator animController = (baseWin.transitionController != null) ? baseWin.transitionController : instance.GetComponent<Animator>();
        CanvasGroup cg = instance.GetComponent<CanvasGroup>();
        if (cg != null) cg.interactable = false;
        // An animation plays only with an enabled animator, useTransitions set and a non-empty
        // state name; otherwise nothing is yielded.
        if (animController != null && animController.enabled && baseWin.useTransitions && !string.IsNullOrEmpty(baseWin.transitionINAnimName))
        {
            yield return StartCoroutine(this.PlayAndWaitForAnimatorState(animController, baseWin.transitionINAnimName));
        }
        if (cg != null) cg.interactable = true;

        if (baseWin.isFullscreen)
        {
            NotifyWindowHidden(top);
        }

        baseWin.OnWindowActivate();
        baseWin.OnWindowShown();
    }



    public IEnumerator WindowTransitionOUT(GameObject instance, BaseWindow baseWin, WindowStackEntry win)
    {
        CanvasGroup cg = instance.GetComponent<CanvasGroup>();
        if (cg != null) cg.interactable = false;

        Animator animController = (baseWin.transitionController != null) ? baseWin.transitionController : instance.GetComponent<Animator>();
        if (animController != null && animController.enabled)
        {
            if (baseWin.useTransitions && baseWin.transitionOUTAnimName != null && baseWin.transitionOUTAnimName != string.Empty)
            {
                yield return StartCoroutine(this.PlayAndWaitForAnimatorState(animController, baseWin.transitionOUTAnimName));
            }

            // The animator is stopped whenever it is enabled, whether or not an out animation
            // played.
            animController.Stop();
        }

        if (cg != null) cg.interactable = true;

        baseWin.OnWindowHidden();
        baseWin.OnWindowDeactivate();
        this.WindowOFF(instance, win);
    }

    /// <summary>
    /// The waiter is set up with the animator and state name before Play is called; this coroutine
    /// ends when the waiter's Wait coroutine ends.
    /// </summary>
    private IEnumerator PlayAndWaitForAnimatorState( Animator anim, string stateName )
    {
        UIAnimationStateWaitHelper waiter = new UIAnimationStateWaitHelper();
        waiter.Setup(anim, stateName);

        anim.Play(stateName);
        
        yield return StartCoroutine(waiter.Wait());
    }


    /// <summary>
    /// A null entry, or one with no recorded instance, does nothing.
    /// </summary>
    protected void NotifyWindowShown(WindowStackEntry stackEntry)
    {

        BaseWindow baseWin = GetBaseWindowFromStackEntry(stackEntry);
        if (baseWin != null)
        {
            baseWin.OnWindowShown();
        }

    }

    protected void NotifyWindowHidden(WindowStackEntry stackEntry)
    {

        BaseWindow baseWin = GetBaseWindowFromStackEntry(stackEntry);
        if (baseWin != null)
        {
            baseWin.OnWindowHidden();
        }

    }

    /// <summary>
    /// Finds the window by stack entry reference in windowInstances; returns null when the entry is
    /// null or not recorded.
    /// </summary>
    protected BaseWindow GetBaseWindowFromStackEntry(WindowStackEntry stackEntry)
    {

        if (stackEntry != null)
        {
            GameObject win = null;
            if (windowInstances.TryGetValue(stackEntry, out win))
            {
                return win.GetComponent<BaseWindow>();
            }
        }

        return null;
    }

    /// <summary>
    /// Registered in Start; forwards an account reload to every recorded window, and each one
    /// refreshes its display.
    /// </summary>
    protected void OnAccountLoaded()
    {
        if(this.windowInstances != null)
        {
            foreach ( KeyValuePair<WindowStackEntry, GameObject> kvp in this.windowInstances )
            {
                if(kvp.Value != null)
                {
                    BaseWindow win = kvp.Value.GetComponent<BaseWindow>();
                    if( win != null )
                    {
                        win.HandleAccountReload(this.sceneKey);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every recorded instance, not just the top one, so a fullscreen window anywhere in the
    /// stack makes this true.
    /// </summary>
    public bool AnyWindowInSceneIsFullscreen()
    {
        if (this.windowInstances != null)
        {
            foreach (KeyValuePair<WindowStackEntry, GameObject> kvp in this.windowInstances)
            {
                if (kvp.Value != null)
                {
                    BaseWindow win = kvp.Value.GetComponent<BaseWindow>();
                    if (win != null)
                    {
                        if (win.isFullscreen)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true for the first recorded window with doesHideTopHUD set, skipping except so a
    /// window that is being hidden is not counted.
    /// </summary>
    public bool AnyWindowInSceneHidesTopHUD(BaseWindow except = null)
    {
        if (this.windowInstances != null)
        {
            foreach (KeyValuePair<WindowStackEntry, GameObject> kvp in this.windowInstances)
            {
                if (kvp.Value != null)
                {
                    BaseWindow win = kvp.Value.GetComponent<BaseWindow>();
                    if (win != null)
                    {
                        if (win != except && win.doesHideTopHUD)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
}
