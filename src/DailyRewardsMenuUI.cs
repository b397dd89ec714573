using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// DailyRewardsMenuUI : BaseWindow
/// 
/// This is a simple menu for the Daily Sign in Rewards.
/// </summary>
public class DailyRewardsMenuUI : BaseWindow
{
    public Text signInLabel;
    public DailyRewardList dailyRewardList;

    protected DailyRewardListItem lastDailyRewardListItem;

    /// <summary>
    /// Init the specified menu. This loads the daily reward data if it is not loaded yet.
    /// </summary>
    /// <param name="f">The f BaseWindowFactory.</param>
    /// <param name="w">The window stack entry.</param>
    /// <param name="editorMode">If set to <c>true</c> editor mode.</param>
    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        // Reward data is loaded before base.Init so the current month's rewards can be read when
        // the display is built.
        if (!StaticDataManager.IsDataLoaded("DailySignInRewardsDB"))
        {
            DailyRewardManager.LoadDailyRewardData();
        }     
        base.Init(f, w, editorMode);
    }
   
    /// <summary>
    /// Updates the display.
    /// This is called after init and can be called to refresh the display as needed.
    /// We update our status text and display the correct number of rewards.
    /// </summary>
    public override void UpdateDisplay(string sceneKey)
    {
        // Three label texts cover zero, one and more sign-ins. A count below zero uses the zero
        // text. The month name comes from the current localization culture and local time.
        base.UpdateDisplay(sceneKey);

        // update our sign in status text
        if (AccountManager.Instance.DailyRewardIndex <= 0)
        {
            signInLabel.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("daily_rewards_sign_in_zero", "You have not signed in during {0}", new object[] {
                LocalizationManager.Instance.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month) });
        }
        else if (AccountManager.Instance.DailyRewardIndex == 1)
        {
            signInLabel.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("daily_rewards_sign_in_single", "You have signed in once during {0}", new object[] {
                LocalizationManager.Instance.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month) });
        }
        else
        {
            // The many-sign-ins key has no fallback text. It receives the count and then the month
            // name as its two arguments.
            signInLabel.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("daily_rewards_sign_in", string.Empty, new object[] {
                AccountManager.Instance.DailyRewardIndex,
                LocalizationManager.Instance.CurrentCulture.DateTimeFormat.GetMonthName(DateTime.Now.Month) });
        }

        // update our list
        if (dailyRewardList != null)
        {
            // UpdateDisplay can run many times, so the handler is removed before it is added to
            // keep exactly one subscription.
            dailyRewardList.OnSelected -= OnDailyRewardListItemSelected;
            dailyRewardList.OnSelected += OnDailyRewardListItemSelected;
            dailyRewardList.Init();
            dailyRewardList.UpdateList(DailyRewardManager.GetRewardsForMonth(DateTime.Now));
        }
    }

    /// <summary>
    /// Handler for item selection. When a player selects an item in the daily rewards this method
    /// is called. Claims the daily reward for the chosen item.
    /// </summary>
    /// <param name="listItem">List item.</param>
    public void OnDailyRewardListItemSelected(ListItemBase listItem)
    {
        lastDailyRewardListItem = (DailyRewardListItem)listItem;

        // The result handlers are attached only while a claim is pending. Both outcomes detach
        // them, so results from claims made elsewhere do not open a window here.
        DailyRewardManager.OnDailyRewardSuccess -= OnDailyRewardSuccess;
        DailyRewardManager.OnDailyRewardSuccess += OnDailyRewardSuccess;
        DailyRewardManager.OnDailyRewardFailure -= OnDailyRewardFailure;
        DailyRewardManager.OnDailyRewardFailure += OnDailyRewardFailure;

        DailyRewardManager.ClaimDailyReward(lastDailyRewardListItem.Item);
    }

    private void OnDailyRewardSuccess()
    {
        DailyRewardManager.OnDailyRewardSuccess -= OnDailyRewardSuccess;
        DailyRewardManager.OnDailyRewardFailure -= OnDailyRewardFailure;

        // These vars are pushed before OpenOther so the ReceivedItem window can read the title,
        // the reward flag and the loot just granted.
        PushVar("RIPTitleKey", "daily_reward_title");
        PushVar("RIPChestOrReward", true.ToString());
        PushVar("RIPItems", JsonUtils.DictToJSON<int, int>(AccountManager.Instance.LastLootChestResults).ToString());

        OpenOther("ReceivedItem");

        // Refresh the claimed entry so it reflects its new state.
        lastDailyRewardListItem.Refresh();
    }

    private void OnDailyRewardFailure()
    {
        DailyRewardManager.OnDailyRewardSuccess -= OnDailyRewardSuccess;
        DailyRewardManager.OnDailyRewardFailure -= OnDailyRewardFailure;
    }

    protected override void OnDestroy()
    {
        // Detaches the handlers if the window closes while a claim is still pending.
        DailyRewardManager.OnDailyRewardSuccess -= OnDailyRewardSuccess;
        DailyRewardManager.OnDailyRewardFailure -= OnDailyRewardFailure;

        base.OnDestroy();
    }
}
