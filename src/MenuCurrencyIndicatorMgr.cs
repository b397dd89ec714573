using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the object that manages our update and callback events for our currency
/// indicators. e.g. Game Money, Premium Money, and Stamina, also known as
/// Coins, Diamonds, Energy Respectively.
/// </summary>
public class MenuCurrencyIndicatorMgr : MonoBehaviour 
{
	/// Constant Member Variables
	private const int premiumItemId = 1501;					///< Premium Money ID
	
	
	/// Public UI Variables
	public Text energyText = null;							///< Is actually Stamina.
	public Text gameCurrencyText = null;					///< Is Game Money
	public Text premiumCurrencyText = null;					///< Is Premium Money
	public NotEnoughGemsUI notEnoughGemsPopup = null;		///< Popup that exists within the panel when buying game money. Defaults to premium window.
	public GameMoneyPopupUI buyGameMoneyPopup = null;		///< Popup that exists within the panel when buying game money. Defaults to premium window.
	
	/// Callbacks
	#region Callbacks
	public void ClickAddEnergy()
	{
		// The click does nothing until the account is loaded.
		if(AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
		{
			int staminaAmount = AccountManager.GetDesignConstantInt("StaminaBuyQuantity", 100);
			int staminaCost = AccountManager.Instance.StaminaBuyCost;
			// Removing before adding keeps repeated clicks from stacking duplicate handlers.
			StaminaPopupUI.onStaminaBuy -= OnStaminaPurchaseConfirm;
			StaminaPopupUI.onStaminaBuy += OnStaminaPurchaseConfirm;
            StaminaPopupUI.onStaminaCancel -= OnStaminaPurchaseCancel;
            StaminaPopupUI.onStaminaCancel += OnStaminaPurchaseCancel;
            StaminaPopupUI.StartStaminaPopup(staminaAmount, staminaCost);
		}
	}
	
	public void ClickAddGameCurrency()
	{
        GameMoneyPopupUI.StartBuyGoldPopup();
	}
    
    public void ClickAddPremiumCurrency()
    {
        BuyGemsPanelUI.StartBuyGemsPopup();
    }
	
	#endregion
	#region Updaters
	/// <summary>
	/// Update our currency displays to reflect that of the account manager.
	/// </summary>
	void Update() 
	{
		bool amLoaded = AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED;
		// Stamina is truncated to a whole number, so 49.9 shows 49. "N0" adds group separators and
		// no decimals. The fixed texts show until the account is loaded.
		if(energyText != null)
			energyText.text = amLoaded ? ((int)AccountManager.Instance.Stamina).ToString("N0") : "50";

        if (gameCurrencyText != null)
			gameCurrencyText.text = amLoaded ? AccountManager.Instance.GameMoney.ToString("N0") : "1,000";

        if (premiumCurrencyText != null)
        {
			premiumCurrencyText.text = amLoaded ? AccountManager.Instance.PremiumMoney.ToString("N0") : "200";
		}
	}
	#endregion
	#region Event Handlers
	
	/// Stamina Handlers
	private void OnStaminaPurchaseConfirm()
	{
		// Both handlers are dropped before the request, so a later popup cannot trigger this
		// purchase again.
		OnStaminaPurchaseCancel();
		ClientRequests.Instance.BuyStamina(ReceiveBuyStaminaResults);
	}			
	private void OnStaminaPurchaseCancel()
	{
		StaminaPopupUI.onStaminaBuy -= OnStaminaPurchaseConfirm;
		StaminaPopupUI.onStaminaCancel -= OnStaminaPurchaseCancel;
	}

	public void ReceiveBuyStaminaResults(WWW request, float timer)
	{
		if (ClientRequests.DidRequestError(request, timer, "BuyStamina"))
		{
			// The failure cause is inferred from local state in this order: too few gems, then
			// sold out, otherwise a connection error.
			int premiumAmount = AccountManager.Instance.StaminaBuyCost;
			if(premiumAmount > AccountManager.Instance.PremiumMoney)
			{
                if (notEnoughGemsPopup == null)
                {
                    MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_stamina", string.Empty), null, true);
					Analytics.LogAnalytic("Errors","Type","InsufficientGemsFailed");
				}
				else 
				{
					notEnoughGemsPopup.Open();
				}
				return;
			}
			
			if (AccountManager.Instance.StaminaBuyInStockCount <= 0)
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_stamina_once", string.Empty), null, false);
				return;
			}
            else
            {
				MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_transaction", "Lost connection to server, could not make transaction."), null, false);
			}
			return;
		}

		// No error occurred, apply the purchase result.
		AccountManager am = AccountManager.Instance;
		// On success the response body replaces the account state.
		am.FromJSON(new JSONObject(request.text, false));
	}
	
	// Game Money [No Specific Transaction Server Callback Stuff]
	#endregion
	
}
