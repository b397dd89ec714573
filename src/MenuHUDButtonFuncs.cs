/*
 * Button handlers for the menu HUD, most of which push a named window onto the scene given by
 * sceneKey through UIStateManager. Several first store scene variables that the opened window
 * reads, such as the quest or achievement mode flag and the daily event filters. The gems button
 * opens its popup directly without using sceneKey.
 */
using UnityEngine;

public class MenuHUDButtonFuncs : MonoBehaviour 
{
	#region Courtesy Function Calls..
	public string sceneKey;
	#endregion
	
	
	/// <summary>
	/// Courtesy function calls.
	/// </summary>
	#region Courtesy Function Calls..
	protected void OpenWin(string windowKey)
	{
		UIStateManager.Instance.PushWindow(sceneKey, windowKey);
	}
	
	
	// Remainder OpenWin calls..
	public void OpenLootChestWin()
	{
		this.OpenWin("LootChests");
	}
	
	public void OpenQuestWin()
	{
		// bool.ToString writes "False" here and "True" in OpenAchievementsWin, so both windows
		// share the one key.
		UIStateManager.Instance.PushSceneVar(sceneKey, "DQPAchievementMode", false.ToString());
		this.OpenWin("Quests");
	}
	
	public void OpenAchievementsWin()
	{
		UIStateManager.Instance.PushSceneVar(sceneKey, "DQPAchievementMode", true.ToString());
		this.OpenWin("Achievements");
	}
	
	public void OpenCraftingWin()
	{
		this.OpenWin("Crafting");
	}
	
	public void OpenSettingsWin()
	{
		this.OpenWin("Settings");
	}
	
	public void OpenDailyRewardsWin()
	{
		this.OpenWin("DailyRewards");
    }

    public void OpenMailWin()
    {
        this.OpenWin("Mail");
    }

	
	public void OpenEquipWin()
	{
		this.OpenWin("Equip");
	}
	
	public void OpenLootSummaryWin()
	{
		this.OpenWin("LootSummary");
	}
	
	public void OpenFighterUnlockWin()
	{
		this.OpenWin("FighterUnlock");
	}
	
	public void OpenDailyEventsWin()
	{
        // These variables go to the current scene, not to sceneKey, so they reach the window only
        // if the two scenes are the same.
        UIStateManager.Instance.PushCurrentSceneVar("EventFilterTypes", "LOOT_BONUS_ONLY,LEVEL_BONUS_ONLY,RELAY");
		UIStateManager.Instance.PushCurrentSceneVar("EventCookieKey", "DailyEventsVisit");
		UIStateManager.Instance.PushCurrentSceneVar("EventHeaderTitleKey", "auto_key_events");
		this.OpenWin("DailyEvents");
    }

    public void OpenRelayMissionPanel()
    {
        this.OpenWin("RelayMissionPanel");
    }

    public void OpenVendorSelectWindow()
    {
        // The vendors screen is visited (the vendor call-to-action listens for it).
        AccountManager.Instance.VisitedVendor();
        // The visit is recorded before the window opens.
        this.OpenWin("VendorSelectWindow");
    }

    public void OpenBuyGemsWindow()
    {
        BuyGemsPanelUI.StartBuyGemsPopup();
    }

    public void OpenLeaderboardFromHUD()
	{
		// This is not a challenge, so clear the challenge level key.
        AccountManager.Instance.ChallengeLevelKey = null;
		this.OpenWin("LeaderboardsModeSelection");
	}

	public void OpenFreeGemsWindow()
	{
		this.OpenWin("TapJoyConfirmation");
	}

	public void OpenCharactersWindow()
	{
		this.OpenWin("Characters");
	}

    public void OpenMap()
    {
        this.OpenWin("Map");
    }
	#endregion
}
