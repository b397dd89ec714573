using Tapjoy;

/// <summary>
/// The Tapjoy ad and offer-wall service: told who the player is, asked to show the main menu
/// placement, and listened to for earned currency, which the game server credits (polled through
/// ClientTapjoy).
/// </summary>
public static class TapJoyManager
{
	public const string MAIN_MENU_PLACEMENT = "MainMenu";

	static bool listening;

	public static void AccountLoaded()
	{
		TapjoyService.SetUserID(AccountManager.Instance.AccountID.ToString());
		SetUserCohort();
		if (!listening)
		{
			TapjoyService.OnEarnedCurrency += OnEarnedCurrency;
			listening = true;
		}
	}

	public static void SetUserCohort()
	{
		if (AccountManager.Instance != null)
		{
			TapjoyService.SetUserCohort(AccountManager.Instance.TestCategory);
		}
	}

	public static void LaunchMainMenuPlacement()
	{
		TapjoyService.ShowPlacement(MAIN_MENU_PLACEMENT);
	}

	static void OnEarnedCurrency()
	{
		if (ClientRequests.Instance != null)
		{
			ClientRequests.Instance.GetUpdatedCurrencyAfterTapjoy();
		}
	}
}
