/*
 * Revive offer window that freezes game time through its own time-scale group and counts down on
 * unscaled time; reaching zero counts as refusing. Yes stops the countdown, disables the button
 * and sends a pay-to-revive request. Success revives the player and closes the window, while
 * failure shows a message and resumes the countdown where it stopped. The gem balance label
 * follows premium-money change events until the window is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PayToReviveUI : BaseWindow
{
	public Text countdownText;
	public Image countdownFillImage;
	public Text costText;
	public Text premiumBalanceText;
	public MsgBoxCallback OnYesClicked;

    public Button yesButton;

	protected float currentSeconds = 0;
	protected float elapsedSeconds = 0;
	protected bool enableCountdown = false;
	protected int timeoutDuration;

	public override bool HidePlayerOnOpen
	{
		get
		{
			return false;
		}
	}

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		// Remove-then-add keeps one subscription if Init runs more than once.
		AccountManager.Instance.OnPremiumMoneyChanged -= HandlePremiumMoneyChanged;
		AccountManager.Instance.OnPremiumMoneyChanged += HandlePremiumMoneyChanged;
		TimeScaleManager.SetTimeScale(0f, TimeScaleGroup.PayToRevive);

		base.Init(f, w, editorMode);
		premiumBalanceText.text = AccountManager.Instance.PremiumMoney.ToString();
		costText.text = GameManager.Instance.PayToReviveGemCost.ToString();
		timeoutDuration = GetReviveTimeoutSeconds();
		countdownFillImage.fillAmount = 0f;
		countdownText.text = timeoutDuration.ToString();
		currentSeconds = timeoutDuration;
		elapsedSeconds = 0;
		enableCountdown = true;
	}

	public void Update()
	{
		if (enableCountdown) {
			// Each frame counts at most 0.2 s, so a hitch cannot jump the timer; a 0.5 s stall
			// advances it only 0.2 s.
			float deltaTimeForCountdown = Mathf.Min(Time.unscaledDeltaTime, 0.2f);
			elapsedSeconds += deltaTimeForCountdown;
			currentSeconds -= deltaTimeForCountdown;
			// Rounded up, so with 8.3 s left the label reads 9.
			countdownText.text = Mathf.CeilToInt(currentSeconds).ToString();
			// Fill runs from 0 to 1 over the timeout; with the default 9 s, 4.5 s elapsed gives
			// 0.5.
			countdownFillImage.fillAmount = elapsedSeconds / timeoutDuration;
			if (currentSeconds <= 0) {
				HandleNoClick();
			}
		}
	}

	protected override void OnDestroy()
	{
		AccountManager.Instance.OnPremiumMoneyChanged -= HandlePremiumMoneyChanged;
		base.OnDestroy();
	}

	public void HandlePremiumMoneyChanged(int newValue, int delta)
	{
		premiumBalanceText.text = AccountManager.Instance.PremiumMoney.ToString();
	}

	public void HandleYesClick()
	{
        yesButton.interactable = false;
		enableCountdown = false;
		ClientRequests.Instance.PayToRevive(new OnPayToReviveCompleted(OnPayToRevive));
	}

	public void HandleNoClick()
	{
		TimeScaleManager.ClearTimeScale(TimeScaleGroup.PayToRevive);
		OnClose();
        GameManager.Instance.Player.OnPlayerRefusedRevive();
	}

	/// <summary>
	/// Back does nothing, so the offer is answered only by yes, no or the timeout.
	/// </summary>
	public override void OnBackButton()
	{
	}

	private void OnPayToRevive(bool error)
	{
		if (!error) {
			GameManager.Instance.OnPlayerRevive();

			OnClose();
		}
		else {
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_failed_pay_to_revive"), null, false);
			// The countdown resumes with the remaining time, not a fresh timeout.
			enableCountdown = true;
		}

        yesButton.interactable = true;
    }

	private int GetReviveTimeoutSeconds()
	{
		// Falls back to 9 seconds for the design constant.
		return AccountManager.GetDesignConstantInt("PayToReviveTimeoutSeconds", 9);
	}
}
