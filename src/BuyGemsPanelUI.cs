using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gem shop window; currentInstance allows only one open at a time and points at the live one.
/// </summary>
public class BuyGemsPanelUI : BaseWindow
{
	public	GemPackageList gemPackageList;
	public	List<int>	gemPackageItemIDs;

	public static BuyGemsPanelUI currentInstance;

	//****************************************************************	
	public static void StartBuyGemsPopup()
	{
		// Already open: don't push a second copy.
		if (currentInstance!=null)
			return;

		// Kill the popups if we have them up
		if (StaminaPopupUI.currentInstance != null)
			StaminaPopupUI.currentInstance.OnClose();
		
		if (GameMoneyPopupUI.currentInstance != null)
			GameMoneyPopupUI.currentInstance.OnClose();

		// Open the buy gems UI
		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "BuyGems");
	}

	//****************************************************************	
	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode=false)
	{
		// Clean up any old handlers
		DailyGemPackPurchaseConfirmation.OnClaimClicked -= HandleDailyGemClaimClick;

		// Set callback to get a claim from the daily gem purchase
		DailyGemPackPurchaseConfirmation.OnClaimClicked += HandleDailyGemClaimClick;

		// Initialize the package list
		gemPackageList.Init();

		base.Init(f, w, editorMode);

		currentInstance = this;
	}

	//****************************************************************	
	protected override void OnDestroy()
	{
		// Only clear it while it still points at this window, so a newer instance stays
		// registered.
		if (currentInstance == this)
			currentInstance = null;

		// The event is static and would otherwise keep calling into this destroyed window.
		DailyGemPackPurchaseConfirmation.OnClaimClicked -= HandleDailyGemClaimClick;

		base.OnDestroy();
	}

	//****************************************************************	
	protected void FetchData(string sceneKey)
	{}

	//****************************************************************	
	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);

		// Update the gem packageList display
		gemPackageList.UpdateList(gemPackageItemIDs);

		base.UpdateDisplay(sceneKey);
	}

	//****************************************************************	
	public void HandleDailyGemClaimClick()
	{
		// Just kill the window and return to the shop scene
		OnClose();
	}
}
