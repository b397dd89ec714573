/*
 * Turns level and daily-quest requests into menu navigation in the scene named by sceneKey.
 * LevelMeta load events store the zone name and level key as scene variables, then open a
 * difficulty select or a mission preview. Daily quest go presses open the leaderboards, an endless
 * event preview, or the map on the matching difficulty. After the account loads, it hooks the menu
 * player's equipment-spawned event, either at once or when the player spawns, and that handler
 * only removes itself. OnDestroy removes the subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelMetaLoadLevelListener : MonoBehaviour
{
    public string sceneKey;

    void Start()
    {
        // Removing before adding keeps one registration per handler.
        LevelMeta.OnLevelMetaLoadLevel -= HandleOnLevelMetaLoadLevel;
        LevelMeta.OnLevelMetaLoadLevel += HandleOnLevelMetaLoadLevel;

        DailyQuests.OnQuestGoButtonPressed -= QuestGo;
        DailyQuests.OnQuestGoButtonPressed += QuestGo;
        AccountManager.Instance.AddAccountLoadedCallback(HandleOnAccountLoaded, true);
    }

    public void OnDestroy()
    {
        DailyQuests.OnQuestGoButtonPressed -= QuestGo;
        LevelMeta.OnLevelMetaLoadLevel -= HandleOnLevelMetaLoadLevel;
        if (AccountManager.Instance != null)
        {
            AccountManager.Instance.RemoveAccountLoadedCallback(HandleOnAccountLoaded);
        }
    }

    /// <summary>
    /// Leaves challenge mode, and pushes the scene variables before PushWindow. Levels with
    /// selectable arduousness open the difficulty window instead of the preview.
    /// </summary>
    public void HandleOnLevelMetaLoadLevel(LevelDetails _level, LevelLoader.ZoneDetails _zone)
    {
        LevelLoader.ZoneDetails zone = _zone;
        LevelDetails level = _level;

        AccountManager.Instance.ChallengeMode = false;

        SetVars(level, zone);

        if (level.selectableArduousness)
        {
            UIStateManager.Instance.PushWindow(this.sceneKey, "DifficultySelectWindow");
        }
        else
        {
            UIStateManager.Instance.PushWindow(this.sceneKey, "MissionPreview");
        }
    }

    /// <summary>
    /// Quest types other than the four handled here open nothing.
    /// </summary>
    public void QuestGo(DailyQuests.BaseQuest quest)
    {
        if (quest.type == DailyQuests.DailyQuestType.COMPLETE_PVPS)
        {
            AccountManager.Instance.ChallengeLevelKey = null;
            // Go to leaderboards
            UIStateManager.Instance.PushWindow(sceneKey, "LeaderboardsModeSelection");
        }
        else if (quest.type == DailyQuests.DailyQuestType.COMPLETE_ENDLESS)
        {
            List<EventManager.DisplayEvent> displayReadyEvents = EventManager.GetDisplayReadyEvents(EventManager.NUM_DAYS_TO_DISPLAY_EVENT_EARLY);
            // The first endless event in its time window whose level is known decides the result:
            // a preview if playable, otherwise the reason message. The method returns after that
            // match; if none matches, nothing opens.
            displayReadyEvents.Sort(DailyEventList.CompareEvents);

            foreach (EventManager.DisplayEvent dE in displayReadyEvents)
            {
                if (dE.eventType == EventManager.EventMode.ENDLESS
                    && dE.IsInTimeWindow())
                {
                    // found endless, check to see the mission we're on.
                    LevelDetails l = LevelLoader.GetLevelDetailsByKey(dE.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
                    if (l != null)
                    {
                        int playerScore;
                        bool played;
                        int available = LevelMeta.CheckLevelAvailability(l, out playerScore, out played, AccountManager.Instance.Arduousness);
                        if (available == (int)LevelMeta.AvailabilityCode.Available)
                        {
                            AccountManager.Instance.ChallengeMode = false;

                            LevelLoader.ZoneDetails zone = null;
                            LevelDetails level = l;
                            zone = LevelLoader.GetZoneDetailsFromLevel(l);

                            SetVars(level, zone);

                            UIStateManager.Instance.PushWindow(this.sceneKey, "MissionPreview");
                        }
                        else
                        {
                            LevelMeta.ShowNotAvailableReason(available, l);
                        }

                        return;
                    }

                }
            }

        }
        else if ((quest.type == DailyQuests.DailyQuestType.BEAT_MISSION_X) || (quest.type == DailyQuests.DailyQuestType.COMPLETE_MISSIONS))
        {
            // Elite map access depends on whether the eliteModeUnlockLevelKey level has been
            // played.
            bool eliteCompleted = AccountManager.Instance.HasUserPlayedLevel(MenuMapUI.eliteModeUnlockLevelKey);

            bool isElite = false;
            DailyQuests.BeatMissionAchievement beatMissionAchievement = quest as DailyQuests.BeatMissionAchievement;
            // A quest of neither type counts as not elite.
            if (beatMissionAchievement != null) isElite = beatMissionAchievement.IsElite();
            DailyQuests.MissionsCompleteQuest MissionCompleteAchievement = quest as DailyQuests.MissionsCompleteQuest;
            if (MissionCompleteAchievement != null) isElite = MissionCompleteAchievement.IsElite();

            // Elite quests open the elite map only after the unlock and non-elite quests open the
            // normal map; an elite quest before the unlock shows a message.
            if (isElite && eliteCompleted != false)
            {
                UIStateManager.Instance.PushCurrentSceneVar("MapOpenDifficulty", AccountManager.LevelDifficulty.ELITE.ToString());
                UIStateManager.Instance.PushWindow(this.sceneKey, "Map");
            }
            else if (!isElite)
            {
                UIStateManager.Instance.PushCurrentSceneVar("MapOpenDifficulty", AccountManager.LevelDifficulty.NORMAL.ToString());
                UIStateManager.Instance.PushWindow(this.sceneKey, "Map");
            }
            else
            {
                MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("key_msg_cannot_open_elite_map", "Sorry, you must beat mission 48 before Elite levels are available."));
            }
        }
    }

    public void SetVars(LevelDetails _level, LevelLoader.ZoneDetails _zone)
    {
        // Both arguments must be non-null; the zone is stored by name and the level by key under
        // sceneKey.
        UIStateManager.Instance.PushSceneVar(sceneKey, "MissionPreviewZoneKey", _zone.name);
        UIStateManager.Instance.PushSceneVar(sceneKey, "MissionPreviewLevelKey", _level.key);
    }

    public void HandleOnAccountLoaded()
    {
        // Removes its own callback so it runs once, then subscribes on the current menu player or
        // registers for the player's spawn. Without a MenuManager nothing is hooked.
        AccountManager.Instance.RemoveAccountLoadedCallback(HandleOnAccountLoaded);
        if (MenuManager.Instance != null)
        {
            if (MenuManager.Instance.Player != null)
            {
                PlayerController player = MenuManager.Instance.Player;
                player.OnEquipmentSpawned -= HandleOnPlayerEquipped;
                player.OnEquipmentSpawned += HandleOnPlayerEquipped;
            }
            else
            {
                MenuManager.Instance.AddPlayerSpawnedCallback(HandleOnPlayerSpawned);
            }
        }
    }

    private void HandleOnPlayerSpawned(PlayerController player)
    {
        if (player != null)
        {
            player.OnEquipmentSpawned -= HandleOnPlayerEquipped;
            player.OnEquipmentSpawned += HandleOnPlayerEquipped;
        }
    }

    private void HandleOnPlayerEquipped()
    {
        // Unsubscribes on the first equipment spawn, so each subscription fires once.
        MenuManager.Instance.Player.OnEquipmentSpawned -= HandleOnPlayerEquipped;
    }
}
