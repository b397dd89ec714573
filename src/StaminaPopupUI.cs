using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Window asking to buy stamina for gems. The opener subscribes to onStaminaBuy/onStaminaCancel
/// and sends the purchase itself; only one popup is open at a time.
/// </summary>
public class StaminaPopupUI : BaseWindow
{
	public const string WINDOW_KEY = "BuyStamina";

	public Text msgText;
	public Text staminaText;
	public Text gemText;

	public static StaminaPopupUI currentInstance = null;

	/// <summary>
	/// Raised when the player confirms; the popup closes right after.
	/// </summary>
	public static event Action onStaminaBuy;

	/// <summary>
	/// Raised when the player declines or backs out.
	/// </summary>
	public static event Action onStaminaCancel;

	// What the popup offers, set by StartStaminaPopup before the window opens.
	protected static int staminaQuantity;
	protected static int staminaCost;

	/// <summary>
	/// Offers quantity stamina for cost gems. The gold and gem popups are closed first.
	/// </summary>
	public static void StartStaminaPopup(int quantity, int cost)
	{
		if (currentInstance != null)
			return;

		staminaQuantity = quantity;
		staminaCost = cost;

		if (GameMoneyPopupUI.currentInstance != null)
			GameMoneyPopupUI.currentInstance.OnClose();

		if (BuyGemsPanelUI.currentInstance != null)
			BuyGemsPanelUI.currentInstance.OnClose();

		UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, WINDOW_KEY);
	}

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		base.Init(f, w, editorMode);

		currentInstance = this;
	}

	protected override void OnDestroy()
	{
		if (currentInstance == this)
			currentInstance = null;

		base.OnDestroy();
	}

	public override void UpdateDisplay(string sceneKey)
	{
		if (msgText != null)
			msgText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("stamina_from_gems_question", "Buy {1} Energy for {0} Gems?", staminaCost, staminaQuantity);

		if (staminaText != null)
			staminaText.text = staminaQuantity.ToString("N0");

		if (gemText != null)
			gemText.text = staminaCost.ToString("N0");

		base.UpdateDisplay(sceneKey);
	}

	public void HandleYesClick()
	{
		OnClose();

		if (onStaminaBuy != null)
			onStaminaBuy();
	}

	public void HandleNoClick()
	{
		OnClose();

		if (onStaminaCancel != null)
			onStaminaCancel();
	}

	public override void OnBackButton()
	{
		HandleNoClick();
	}
}
