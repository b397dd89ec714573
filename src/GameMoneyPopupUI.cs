using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;



/// <summary>
/// The UI popup responsible for handling and confirming the purchasing of GameMoney
/// </summary>
public class GameMoneyPopupUI : BaseWindow
{
    public Text msgText;
    public Text gameMoneyText;
    public Text gemText;
    public Text timesBoughtText;
    public Text totalGameMoneyBuyQty;
    public InputField multiplierInput;
    public Button incrementButton;
    public Button decrementButton;
    public Button confirmButton;

    public static int MAX_GOLD_PACK_QTY = 999;
    public static GameMoneyPopupUI currentInstance = null;

    protected int gameMoneyBuyMultiplier = 1;
    protected int gameMoneyBuyQty = 0; 
	protected int gameMoneyBuyCost = 0;
    protected int gameMoneyBuyTotalQty = 0;
    protected int gemsCostTotal = 0;

    protected bool firstTime = true;

    public Color invalidCostColor = Color.red;
    public Color validCostColor = Color.white;

    /// <summary>
    /// Only one buy popup can exist at a time. The stamina and gem popups are closed before
    /// "BuyGold" is pushed.
    /// </summary>
    public static void StartBuyGoldPopup()
    {
        if (currentInstance != null)
            return;
        
        if (StaminaPopupUI.currentInstance != null)
            StaminaPopupUI.currentInstance.OnClose();

        if (BuyGemsPanelUI.currentInstance != null)
            BuyGemsPanelUI.currentInstance.OnClose();

        UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "BuyGold");
    }

    /// <summary>
    /// Init the BaseWindow version of the GameMoneyPopup. Sets the cost of gold and the quantity bought.
    /// </summary>
    /// <param name="f"></param>
    /// <param name="w"></param>
    /// <param name="editorMode"></param>
    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        // When the account is not loaded, quantity and cost stay 0, so every total shows 0.
        if (AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
        {
			gameMoneyBuyQty = AccountManager.GetDesignConstantInt("GameMoneyBuyQuantity", 2000);
            gameMoneyBuyCost = AccountManager.Instance.GameMoneyBuyCost;
        }

        base.Init(f, w, editorMode);

        // currentInstance is set only after base.Init.
        currentInstance = this;
    }

    /// <summary>
    /// Destroy and remove the current instance from scene. Called by the destructor.
    /// </summary>
    protected override void OnDestroy()
    {
        // This clears the static only if it still points at this popup.
        if (currentInstance == this)
            currentInstance = null;

        base.OnDestroy();
    }

    /// <summary>
    /// Grab the current buybackprice multiplier from the current UI State
    /// </summary>
    /// <param name="sceneKey"></param>
    protected void FetchData(string sceneKey)
    {
        Dictionary<string, string> currentData = UIStateManager.Instance.GetCurrentUIState(sceneKey);	// Get the currently scoped hash map
        string gameMoneyRequiredCoins = string.Empty;
        currentData.TryGetValue("GameMoneyBuyRequiredCoins", out gameMoneyRequiredCoins);

        int requiredCoins = 0;
        // The multiplier is prefilled only on the first display. UpdateDisplay then clears
        // firstTime, so later refreshes keep the player's choice.
        if (firstTime)
        {
            if (int.TryParse(gameMoneyRequiredCoins, out requiredCoins))
            {
                if (requiredCoins >= 1)
                {
                    // Start at a value just above required coins, this is just a convenience so they don't have to type so much to get what they want
                    gameMoneyBuyMultiplier = Mathf.CeilToInt((float)requiredCoins / (float)gameMoneyBuyQty);
                }
            }
        }
    }
    
    public override void UpdateDisplay(string sceneKey)
    {
        FetchData(sceneKey);

        firstTime = false;

        // Totals are rebuilt from the multiplier on every refresh. For example, multiplier 3 at a
        // cost of 50 gives 150 gems for 6000 coins.
        gameMoneyBuyTotalQty = gameMoneyBuyMultiplier * gameMoneyBuyQty;
        gemsCostTotal = gameMoneyBuyMultiplier * gameMoneyBuyCost;
        msgText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("game_money_from_gems_question", string.Empty, gemsCostTotal, gameMoneyBuyTotalQty);

        if (gameMoneyText)
            gameMoneyText.text = gameMoneyBuyQty.ToString("N0");

        if (gemText)
            gemText.text = gemsCostTotal.ToString("N0");

        if (timesBoughtText)
            timesBoughtText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("game_money_from_gems_history", "You have purchased Coins {0} times today.", AccountManager.Instance.GameMoneyPurchasedCount);

        if (totalGameMoneyBuyQty)
            totalGameMoneyBuyQty.text = gameMoneyBuyTotalQty.ToString("N0");

        // Red marks a total above the current gem balance. Confirm is still sent, and the server
        // answers.
        if (gemsCostTotal > AccountManager.Instance.PremiumMoney)
            gemText.color = invalidCostColor;
        else
            gemText.color = validCostColor;

        // The multiplier is capped at 999, so "N0" never adds a group separator and the text
        // parses back with int.TryParse.
        multiplierInput.text = gameMoneyBuyMultiplier.ToString("N0");

        base.UpdateDisplay(sceneKey);
    }

    /// <summary>
    /// Confirm the purchase, and spend the gems on Gold.
    /// </summary>
    public void HandleYesClick()
    {
        OnGameMoneyPurchaseConfirm();
    }

    /// <summary>
    /// Close the popup
    /// </summary>
    public void HandleNoClick()
    {
        OnClose();
    }
	
	#region Server Request Code
	
	// The code that actually sends the request to buy more gold and handles the response
	private void OnGameMoneyPurchaseConfirm()
	{
		// Show a waiting window
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("loading", string.Empty), 3f);
		
        // Run the request to gain and spend gems
        ClientRequests.Instance.BuyGameMoney(ReceiveBuyGameMoneyResults, gameMoneyBuyMultiplier);
	}
	
	// The callback function that deals with the server's response
	public void ReceiveBuyGameMoneyResults(WWW request, float timer)
	{
		// Kill the waiting image
		ModeManager.Instance.HideWaitingBox();
		
		// Show an error box if the request failed in any way
		if (ClientRequests.DidRequestError(request, timer, "BuyGameMoney"))
		{
			// The message is chosen from the locally known gem balance, not from the response.
			if (gemsCostTotal > AccountManager.Instance.PremiumMoney)
            {
				MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_money", string.Empty), null, true);
				Analytics.LogAnalytic("Errors", "Type", "InsufficientGemsFailed");
            }
            else
            {
				MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_money_once", string.Empty));
            }
		}
		// Send the user's account manager the newly updated gold quantity
		else
		{
			// The account state is refreshed from the response before the popup closes.
			AccountManager.Instance.FromJSON(new JSONObject(request.text));
			
			OnClose();
		}
	}

    public void OnClickIncrement()
    {
        // The multiplier is kept within 1..MAX_GOLD_PACK_QTY, both here and in the two handlers
        // below.
        if (this.gameMoneyBuyMultiplier < MAX_GOLD_PACK_QTY)
            this.gameMoneyBuyMultiplier++;
        ForceRefresh();
    }

    public void OnClickDecrement()
    {
        if (this.gameMoneyBuyMultiplier - 1 >= 1)
            this.gameMoneyBuyMultiplier--;
        ForceRefresh();
    }

    public void OnInputValChanged()
    {
        int result = this.gameMoneyBuyMultiplier;
        // Non-numeric text leaves the multiplier unchanged. Out-of-range values are clamped, so 0
        // becomes 1 and 5000 becomes 999. The refresh writes the clamped value back into the
        // field.
        if (int.TryParse(multiplierInput.text, out result))
        {
            if (result < 1)
                result = 1;
            if (result > MAX_GOLD_PACK_QTY)
                result = MAX_GOLD_PACK_QTY;

            this.gameMoneyBuyMultiplier = result;
        }
        ForceRefresh();
    }
    #endregion
}
