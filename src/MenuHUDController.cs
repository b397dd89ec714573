/*
 * Keeps a single static reference to the HUD object and shows or hides it in response to menu show
 * and hide events and BaseWindow's top-HUD event. Awake claims Instance and subscribes using
 * remove-then-add so handlers are never doubled. OnDestroy unsubscribes and clears Instance only
 * if it still points here.
 */
using UnityEngine;

public class MenuHUDController : MonoBehaviour 
{
	#region Structors
	protected static MenuHUDController instance;
	public static MenuHUDController Instance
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
	
	void Awake()
	{
		MenuHUDController.Instance = this;
		// Just make sure that these are set.
		MenuUIBase.OnMenuUIBaseHide -= HandleMenuHidden;
		MenuUIBase.OnMenuUIBaseHide += HandleMenuHidden;
		MenuUIBase.OnMenuUIBaseShow -= HandleMenuShown;
		MenuUIBase.OnMenuUIBaseShow += HandleMenuShown;
        BaseWindow.OnShowTopHUD -= HandleOnShowTopHUD;
        BaseWindow.OnShowTopHUD += HandleOnShowTopHUD;
    }

	void OnDestroy()
	{
		MenuUIBase.OnMenuUIBaseHide -= HandleMenuHidden;
		MenuUIBase.OnMenuUIBaseShow -= HandleMenuShown;
        BaseWindow.OnShowTopHUD -= HandleOnShowTopHUD;
        // Checking identity keeps a newer controller's registration intact.
        if (instance == this)
		{
			instance = null;
		}
	}
	#endregion
	
	#region Handlers
	public void HandleOnShowTopHUD( bool show )
	{
		if(show) { ShowHUD(); }
		else { HideHUD(); }
	}
	
	public void HandleMenuShown(MenuUIBase mnu)
	{
		if(mnu.ShouldHideHUD)
		{
			HideHUD();
		}
		else
		{
			ShowHUD();
		}
	}
	
	public void HandleMenuHidden(MenuUIBase mnu)
	{
		// Once again, assume that we should.
		ShowHUD();
	}
	#endregion
	
	#region Public Interface
	public static void ShowHUD()
	{
		// These static calls go through Instance, so they need a controller that has run Awake and
		// not been destroyed.
		MenuHUDController.Instance.gameObject.SetActive(true);
	}
	
	public static void HideHUD()
	{
		MenuHUDController.Instance.gameObject.SetActive(false);
	}
	#endregion
	
}
