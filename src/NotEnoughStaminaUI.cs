/*
 * Popup shown when stamina runs out. Yes closes it and, once the account is loaded, opens the
 * stamina purchase popup with the design-constant quantity (default 100) and the account's current
 * cost. It listens to that popup's buy and cancel events for a single answer. A confirmed buy
 * sends a server request whose reply either updates the account from JSON or shows an error chosen
 * by gem balance and stock.
 */
using UnityEngine;

public class NotEnoughStaminaUI : MenuUIBase
{
	public NotEnoughGemsUI notEnoughGemsPopup;

    public void HandleYesClick()
    {
        Close();

        if (AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
        {
            int quantity = AccountManager.GetDesignConstantInt("StaminaBuyQuantity", 100);
            int cost = AccountManager.Instance.StaminaBuyCost;

            // Removing before adding keeps a single subscription if yes is clicked again before
            // the stamina popup answers.
            StaminaPopupUI.onStaminaBuy -= OnStaminaPurchaseConfirm;
            StaminaPopupUI.onStaminaBuy += OnStaminaPurchaseConfirm;

            StaminaPopupUI.onStaminaCancel -= OnStaminaPurchaseCancel;
            StaminaPopupUI.onStaminaCancel += OnStaminaPurchaseCancel;

            StaminaPopupUI.StartStaminaPopup(quantity, cost);
        }
    }

    public void HandleNoClick()
    {
        Close();
    }

    public void OnGUI()
    {
        if (Event.current.type == EventType.keyDown && Event.current.keyCode == KeyCode.Escape)
        {
            HandleNoClick();
        }
    }

    void OnStaminaPurchaseConfirm()
    {
        // Unsubscribes both handlers first, so each stamina popup's confirm is handled only once.
        OnStaminaPurchaseCancel();

        ClientRequests.Instance.BuyStamina(new ClientRequests.WwwRequestArrivedOrTimedOut(ReceiveBuyStaminaResults));
    }

    void OnStaminaPurchaseCancel()
    {
        StaminaPopupUI.onStaminaBuy -= OnStaminaPurchaseConfirm;
        StaminaPopupUI.onStaminaCancel -= OnStaminaPurchaseCancel;
    }

    public void ReceiveBuyStaminaResults(WWW request, float timer)
    {
        // On a failed request the message is chosen in order: too few gems first, then no
        // purchases left in stock, then a lost-connection fallback.
        if (ClientRequests.DidRequestError(request, timer, "BuyStamina") == true)
        {
			int cost = AccountManager.Instance.StaminaBuyCost;

			if (cost > AccountManager.Instance.PremiumMoney) {
				// Without an assigned gems popup, a message box is shown and the failure is logged
				// to analytics instead.
				if (notEnoughGemsPopup == null)
				{
					MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_stamina"), null, false);
					Analytics.LogAnalytic("Errors", "Type", "InsufficientGemsFailed");
				}
				else {
					notEnoughGemsPopup.Open();
				}
			}
            else if (AccountManager.Instance.StaminaBuyInStockCount <= 0)
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_stamina_once"), null, false);
            }
            else
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_lost_con_transaction", "Lost connection to server, could not make transaction."), null, false);
            }
            return;
        }

        // On success the response body is parsed into the account state.
        AccountManager.Instance.FromJSON(new JSONObject(request.text));
    }
}
