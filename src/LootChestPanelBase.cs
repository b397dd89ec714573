/*
 * Drives one loot chest panel. Init stores the chest record and fills both cost labels. Update
 * polls the account every frame to choose between buy and open mode, then refreshes the stock,
 * countdown and button labels. HandleOpenButtonClick sends a buy or open request and subscribes to
 * the static LootChest success and failure events. Either handler unsubscribes again and passes
 * the result on through OnLootChestResponse, and OnDestroy also unsubscribes. Update does nothing
 * until Init has set the record.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LootChestPanelBase : MonoBehaviour {

    [SerializeField]
    public Text inStockCountTxt;

    [SerializeField]
    public Text nextChestTxt;

    [SerializeField]
    public Text openButtonTxt;

    [SerializeField]
    public GameObject gameCurrencyCostRoot;

    [SerializeField]
    public Text gameCurrencyCostTxt;

    [SerializeField]
    public GameObject premiumCurrencyCostRoot;

    [SerializeField]
    public Text premiumCurrencyCostTxt;

    [SerializeField]
    public Button openButton;

    public OnLootChestButtonClick OnLootChestButtonClick;
    public OnLootChestResponse OnLootChestResponse;

    /// <summary>
    /// Update recomputes buyMode every frame, and HandleOpenButtonClick reads it to choose between
    /// BuyLootChest and OpenLootChest.
    /// </summary>
    protected bool buyMode = false;
    protected LootChestRecord item;

    public void Init(LootChestRecord item) {
        this.item = item;
        // Only the currency that pays for the chest shows its cost and the other label reads zero;
        // for example, a game-money chest costing 50 shows 50 and 0.
        if (item.purchaseWithGameMoney)
        {
            gameCurrencyCostTxt.text = item.cost.ToString();
            premiumCurrencyCostTxt.text = "0";
        }
        else
        {
            premiumCurrencyCostTxt.text = item.cost.ToString();
            gameCurrencyCostTxt.text = "0";
        }
    }

    void Update() {
        if (item != null) {
            string nextStockCountdownStr = "00:00:00";
            int inStockCount = item.restockCount;
            LootChestStatus chestStatus;
            DateTime restockTime;

            // buyMode is the inverse of what GetLootChestInfo returns; when it is true the cost
            // roots are shown and the open label is hidden.
            buyMode = !AccountManager.Instance.GetLootChestInfo(item, out chestStatus, out restockTime);

            gameCurrencyCostRoot.SetActive(buyMode);
            premiumCurrencyCostRoot.SetActive(buyMode);
            openButtonTxt.gameObject.SetActive(!buyMode);

            // With no status, the count falls back to restockCount, so the label reads full stock,
            // for example 3 of 3.
            if (chestStatus != null) {
                inStockCount = chestStatus.inStockCount;
            }

            // The countdown is restockTime minus the offset-adjusted UTC now; outside buy mode it
            // keeps the zero default and its label is hidden.
            if (buyMode) {
                nextStockCountdownStr = StringUtils.ToTimeString(restockTime - AccountManager.Instance.UTCNowWithOffset());
            }

            inStockCountTxt.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("chests_claimed", string.Empty, inStockCount, item.restockCount);
            nextChestTxt.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("next_chest_time", string.Empty, nextStockCountdownStr);
            nextChestTxt.gameObject.SetActive(buyMode);
            openButtonTxt.text = LocalizationManager.Instance.GetLocalizedString(buyMode ? "buy_caps" : "open_caps", string.Empty);
        }
    }

    void OnDestroy() {
        LootChest.OnLootChestSuccess -= OnLootChestOpenSuccess;
        LootChest.OnLootChestFailure -= OnLootChestOpenFailure;
    }

    public void HandleOpenButtonClick() {
        if (OnLootChestButtonClick != null) {
            OnLootChestButtonClick(this);
        }

        // Removing each handler before adding it keeps repeated clicks from registering it twice,
        // so one result raises one callback.
        LootChest.OnLootChestSuccess -= OnLootChestOpenSuccess;
        LootChest.OnLootChestSuccess += OnLootChestOpenSuccess;
        LootChest.OnLootChestFailure -= OnLootChestOpenFailure;
        LootChest.OnLootChestFailure += OnLootChestOpenFailure;

        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("msg_open_loot_chest", "Opening Loot Chest!"), 3);

        if (buyMode) {
            LootChest.BuyLootChest(item);
        }
        else {
            LootChest.OpenLootChest(item);
        }
    }

    /// <summary>
    /// Both handlers drop both subscriptions, so this panel ignores later chest results until its
    /// button is clicked again.
    /// </summary>
    void OnLootChestOpenFailure() {
        ModeManager.Instance.HideWaitingBox();
        LootChest.OnLootChestSuccess -= OnLootChestOpenSuccess;
        LootChest.OnLootChestFailure -= OnLootChestOpenFailure;

        if (OnLootChestResponse != null) {
            OnLootChestResponse(item, false);
        }

    }

    void OnLootChestOpenSuccess() {
        ModeManager.Instance.HideWaitingBox();
        LootChest.OnLootChestSuccess -= OnLootChestOpenSuccess;
        LootChest.OnLootChestFailure -= OnLootChestOpenFailure;

        if (OnLootChestResponse != null) {
            OnLootChestResponse(item, true);
        }
    }
}
