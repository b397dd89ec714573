using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton HUD overlay. It hides while any MenuUIBase is shown and reappears when one hides. It
/// also runs the startup tutorial, push prompt and mail alert sequence once per instance.
/// </summary>
public class SimpleMenuHUDController : MonoBehaviour
{
    protected static SimpleMenuHUDController instance;
    public static SimpleMenuHUDController Instance
    {
        get
        {
            return instance;
        }

        private set
        {
            instance = value;
        }
    }


    private void Awake()
    {
        // The last instance to wake becomes Instance. OnDestroy clears it only if it still points
        // to this object.
        Instance = this;
    }

    //Common first time setup
    private const int itemIdForCraftingTutorial = 232001;

    /// <summary>
    /// Start this instance.
    /// </summary>
    private void Start()
    {
        // Removing before adding keeps at most one subscription of this handler on each static
        // event.
        DailyQuests.OnQuestGoButtonPressed -= QuestGo;
        DailyQuests.OnQuestGoButtonPressed += QuestGo;

        MenuUIBase.OnMenuUIBaseShow -= HandleMenuShown;
        MenuUIBase.OnMenuUIBaseShow += HandleMenuShown;

        MenuUIBase.OnMenuUIBaseHide -= HandleMenuHidden;
        MenuUIBase.OnMenuUIBaseHide += HandleMenuHidden;

        BaseWindow.OnBaseWindowClosed += HandleAnyWindowClosed;

		// Start runs once per instance, so this sequence runs once. Later checks happen in
		// HandleAnyWindowClosed. It runs on the menu's UI manager: this HUD hides (is deactivated)
		// whenever a menu page shows, which would end it.
		MenuUIManager.Instance.StartCoroutine(CheckForTutorials());
    }

    /// <summary>
    /// Checks for tutorial pops in an orderly fashion, ensuring no collision between
    /// tutorial sequencing and after-tutorial sequences.
    /// 
    /// Also checks for service pushes.
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckForTutorials()
    {
        //Make sure no other windows are opening up.
        if(UIStateManager.Instance.IsAnyWindowOpen())
        {
            // If a window is already open, nothing below runs for this instance: no tutorials,
            // push prompts, mail alerts or Tapjoy placement.
            yield break;
        }

		// The open-window check above runs before this wait and is not repeated afterwards.
		yield return new WaitForSeconds(0.25f);

        //Make sure enough has loaded locally through the account manager.
		while (AccountManager.Instance.State != AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED)
		{
			yield return null;
		}
		if ((AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED))
        {
            //See if we need to show the tutorial for the last mission.
            if (LevelLoader.LastLevelEndTutorialId < 0)
			{
                // A negative id means no pending outro tutorial. The lookup result is stored in
                // the static, so later passes reuse it.
                LevelLoader.LastLevelEndTutorialId = LevelLoader.FindMissingOutroTutorials();
			}

		    if (LevelLoader.LastLevelEndTutorialId >= 0)
		    {
				TutorialManager.ShowTutorialIfNeeded((TutorialId)LevelLoader.LastLevelEndTutorialId, MenuUIManager.Instance);

			    // Waits frame by frame until the outro tutorial ends, so the checks below do not
			    // start a second tutorial on top of it.
			    while (TutorialManager.IsInTutorial())
				{
					yield return null;
				}
		    }

		
			//Check to see if we need to kick off the pve tutorials.
		    if(!TutorialManager.IsInTutorial())
			{
				// A missing status or a negative score counts as city1 not completed.
				Level.LevelStatus levelStat = AccountManager.Instance.GetLevelStatusForLevel("city1");

			    if( levelStat == null || levelStat.score < 0 )
			    {
					TutorialManager.ShowTutorialIfNeeded(TutorialId.MapCallToAction, MenuUIManager.Instance);
			    }
				//Show the main UI and equip after the city 1 mission.
			    else if( !TutorialManager.HasTutorialShown(TutorialId.EquipScreen) )
			    {
					// The MainUIHub flag is cleared first, so the hub tutorial is offered again on
					// every pass until EquipScreen has been shown.
					TutorialManager.ClearTutorialShown(TutorialId.MainUIHub);
					TutorialManager.ShowTutorialIfNeeded(TutorialId.MainUIHub, MenuUIManager.Instance);
			    }
			}

		    if(!TutorialManager.IsInTutorial() && TutorialManager.HasTutorialShown(TutorialId.EquipScreen))
		    {
				Level.LevelStatus levelStat = AccountManager.Instance.GetLevelStatusForLevel("city2");

			    if(levelStat == null || levelStat.score < 0)
			    {
					//Show the campaign map tutorial after second level.
					TutorialManager.ClearTutorialShown(TutorialId.MapRecovery);
					// Like MainUIHub, MapRecovery is re-offered on every pass until city2 has a
					// non-negative score.
					TutorialManager.ShowTutorialIfNeeded(TutorialId.MapRecovery, MenuUIManager.Instance);
			    }
			}

		    if(!TutorialManager.IsInTutorial() && !TutorialManager.HasTutorialShown(TutorialId.Command))
		    {
				//Show the command tutorial.
				TutorialManager.ShowTutorialIfNeeded(TutorialId.Command, MenuUIManager.Instance);
		    }

		    //Show the crafting tutorial after the first unlocked reward is acquired.
		    if(!TutorialManager.IsInTutorial() && !TutorialManager.HasTutorialShown(TutorialId.CraftingIntro) && !TutorialManager.HasTutorialShown(TutorialId.Crafting))
			{
				// Only blueprints for character 0's tier-1 default equipment are considered.
				int[] defaultEquip = CharacterManager.GetCharacterMetaById(0).tier1DefaultEquippedIds;

				StatItemJaltaria itemValue = AccountManager.Instance.GetItemOfType(LootItem.ItemType.BLUEPRINT, LootItem.Rarity.UNKNOWN, EquipableType.NONE, defaultEquip);

				//Make sure they have enough that they have the option to actually craft it.
				if(itemValue != null && AccountManager.Instance.Inventory.ContainsKey(itemValue))
				{
					int invAmount = AccountManager.Instance.Inventory[itemValue];

					RecipeRecord recipe = Crafter.GetRecipeByID(itemValue.LootItem.recipeID);

					if(invAmount > 0 && recipe != null)
					{
						bool bCanCraft = true;

						// The initial true is always overwritten here.
						bCanCraft = Crafter.CanCraftRecipe(recipe, AccountManager.Instance.Inventory, AccountManager.Instance.GameMoney);

						if(bCanCraft)
						{
							// Uses this HUD as the host instead of MenuUIManager.
							TutorialManager.ShowTutorialIfNeeded(TutorialId.CraftingIntro, Instance);
						}
					}
				}
			}

            //Show the vendor and store tutorial after the crafting tutorial.
            if (!TutorialManager.IsInTutorial() && !TutorialManager.HasTutorialShown(TutorialId.StoreAndVendors) && TutorialManager.HasTutorialShown(TutorialId.Crafting))
            {
                Level.LevelStatus stat = AccountManager.Instance.GetLevelStatusForLevel("city7a");

                // Here StoreAndVendors also needs city7a completed. HandleAnyWindowClosed only
                // needs Crafting to have been shown.
                if(stat != null && stat.score >= 0)
                {
					TutorialManager.ShowTutorialIfNeeded(TutorialId.StoreAndVendors, Instance);
                }
            }
            //Artifact tutorials only need to be checked in case the tutorials ever collide.
            AccountManager.Instance.CheckForFighterDisksTutorial();
            AccountManager.Instance.CheckForFighterUnlockTutorial();
        }

        //If we didn't start one of the tutorials, check to see if we should ask for push notifications.
        if(!TutorialManager.IsInTutorial())
        {
            //1+ mission key
            if(LevelLoader.LastLevelKey != null && !AccountManager.Instance.PushNotificationAskingState_Done)
            {   
                //First try challenge
                if(AccountManager.Instance.ChallengeMode && !AccountManager.Instance.PushNotificationAskingState_Challenge)
                {
                    AccountManager.Instance.PushNotificationAskingState_Challenge = true;
                    AccountManager.Instance.SaveCookie();
                    ModeManager.Instance.AskForPushNotification();
                    yield break;
                }
                //Mission 17/17ish?
                else if(LevelLoader.LastLevelKey == AccountManager.GetDesignConstantString("AskPushNotificationMission1", "city9")
                        && !AccountManager.Instance.PushNotificationAskingState_Mission17)
                {
                    AccountManager.Instance.PushNotificationAskingState_Mission17 = true;
                    AccountManager.Instance.SaveCookie();
                    ModeManager.Instance.AskForPushNotification();
                    yield break;
                }
                //Mission 31/32?
                else if(LevelLoader.LastLevelKey == AccountManager.GetDesignConstantString("AskPushNotificationMission2", "city14")
                        && !AccountManager.Instance.PushNotificationAskingState_Mission31)
                {
                    AccountManager.Instance.PushNotificationAskingState_Mission31 = true;
                    AccountManager.Instance.SaveCookie();
                    ModeManager.Instance.AskForPushNotification();
                    yield break;
                }
            }
            //Ask for push notification when running low on stamina.
            if(AccountManager.Instance.Stamina < 5 && AccountManager.Instance.PushNotificationAskingState_Stamina < 3 && !AccountManager.Instance.PushNotificationAskingState_Done)
            {
                AccountManager.Instance.PushNotificationAskingState_Stamina++;
                AccountManager.Instance.SaveCookie();
                ModeManager.Instance.AskForPushNotification();
                yield break;
            }
        }

        //Check for service pushes.
        if(!TutorialManager.IsInTutorial())
        {
            //Only hit EOL when all the tutorials have been cleared and the main UI is good to go.
			if(TutorialManager.HasTutorialShown(TutorialId.MissionPreview) && TutorialManager.HasTutorialShown(TutorialId.MainUIHub))
            {
				// The end-of-mission alert for the last level wins. Main-menu and then PvP alerts
				// are tried only if none was shown, so at most one alert appears.
				if(LevelLoader.LastLevelKey == null || !InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.END_OF_MISSION, LevelLoader.LastLevelKey))
				{
					if(InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.MAIN_MENU))
					{
						yield break;
					}
					if(InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.PVP_RETALIATE))
					{
						yield break;
					}
				}
            }

			// Reached whenever no tutorial is running and no alert returned early, including
			// before MissionPreview and MainUIHub have been shown.
			TapJoyManager.LaunchMainMenuPlacement();
        }
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    private void OnDestroy()
    {
        DailyQuests.OnQuestGoButtonPressed -= QuestGo;
        MenuUIBase.OnMenuUIBaseHide -= HandleMenuHidden;
        MenuUIBase.OnMenuUIBaseShow -= HandleMenuShown;
        BaseWindow.OnBaseWindowClosed -= HandleAnyWindowClosed;
        // Leaves Instance alone if another HUD has already replaced it.
        if (instance == this)
        {
            instance = null;
        }
    }

    public void QuestGo(DailyQuests.BaseQuest quest)
    {
        // Quest types other than these two are ignored.
        if (quest.type == DailyQuests.DailyQuestType.COMPLETE_RELAYS)
        {
            //Show the relay panel.
            UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "RelayMissionPanel");
        }
        else if (quest.type == DailyQuests.DailyQuestType.COMPLETE_DAILY_CHALLENGE)
        {
            //Set the filter to campaign top level events.
            UIStateManager.Instance.PushCurrentSceneVar("EventFilterTypes", "CAMPAIGN_MAP");
            // Scene vars are pushed before the window, so they are already set when DailyEvents is
            // pushed.
            UIStateManager.Instance.PushCurrentSceneVar("EventCookieKey", "DailyChallengesVisit");
            UIStateManager.Instance.PushCurrentSceneVar("EventHeaderTitleKey", "key_daily_challenges");

            //Show the daily challenges panel.
            UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DailyEvents");
        }
    }

    /// <summary>
    /// Handles the menu shown event.
    /// </summary>
    /// <param name="mnu"></param>
    public void HandleMenuShown(MenuUIBase mnu)
    {
        // Deactivating the GameObject also stops OnGUI, so Escape is ignored while a menu is
        // shown. Show and hide calls are not counted: one hide event re-shows the HUD even if
        // another menu is still up.
        HideHUD();
    }

    /// <summary>
    /// Handles the menu hidden event.
    /// </summary>
    /// <param name="mnu"></param>
    public void HandleMenuHidden(MenuUIBase mnu)
    {
        ShowHUD();
    }

    /// <summary>
    /// Handles the any window closed event.
    /// </summary>
    /// <param name="win"></param>
    public void HandleAnyWindowClosed(BaseWindow win)
    {
        //See if all the windows are closed.
        if (!UIStateManager.Instance.IsAnyWindowOpen())
        {
            //Check to see if we need to kick off the store and vendors tutorial.
            if (!TutorialManager.IsInTutorial())
            {
                //StoreAndVendor
                if (!TutorialManager.HasTutorialShown(TutorialId.StoreAndVendors) && TutorialManager.HasTutorialShown(TutorialId.Crafting))
                {
					// Unlike the startup check, this path does not require city7a completed.
					TutorialManager.ShowTutorialIfNeeded(TutorialId.StoreAndVendors, Instance);
                }

                //Artifact tutorials only need to be checked in case the tutorials ever collide.
                AccountManager.Instance.CheckForFighterDisksTutorial();
                AccountManager.Instance.CheckForFighterUnlockTutorial();
            }

            //Only hit EOL when all the tutorials have been cleared and the main UI is good to go.
            if (TutorialManager.HasTutorialShown(TutorialId.MissionPreview) && TutorialManager.HasTutorialShown(TutorialId.MainUIHub))
            {
                // Same alert priority as at startup: end-of-mission first, then main menu, then
                // PvP. At most one is shown.
                if (LevelLoader.LastLevelKey == null || !InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.END_OF_MISSION, LevelLoader.LastLevelKey))
                {
                    if (InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.MAIN_MENU))
                    {
                        return;
                    }
                    if (InGameMail.CheckForAlertMessage(InGameMail.InGameMailMessageType.PVP_RETALIATE))
                    {
                        return;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Shows the HUD.
    /// </summary>
    public static void ShowHUD()
    {
        // Does nothing before the first Awake or after the instance is destroyed.
        if (Instance != null)

            Instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the HUD.
    /// </summary>
    public static void HideHUD()
    {
        if (Instance != null)
            Instance.gameObject.SetActive(false);
    }




    public void OnGUI()
    {
        // OnGUI can receive several events per frame. Acting only on KeyUp gives one prompt per
        // press.
        if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Escape)
        {
            if (!UIStateManager.Instance.IsAnyWindowOpen() && !TutorialManager.IsInTutorial())
            {
                MenuUIManager.Instance.ShowYesNoBox("Exit?", new MsgBoxCallback(Exit));
            }
        }
    }

    /// <summary>
    /// Virtual so a subclass can replace quitting with other behaviour.
    /// </summary>
    public virtual void Exit()
    {
        Application.Quit();
    }
}
