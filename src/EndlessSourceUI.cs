/*
 * Shows one endless event source: the mode name, a countdown to the event's start or end, a
 * difficulty icon and description, a prerequisite tip and a go button. Init must run first with
 * the event, level and arduousness. Until then the countdown does nothing because theEvent is
 * null, and the go button also needs level. Each frame, the countdown header switches between
 * "Event Ends" and "Event Begins" by time window, and go-button visibility is recomputed.
 * OnGoButtonClick stores the difficulty and level keys and opens either difficulty select or
 * mission preview.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EndlessSourceUI : MonoBehaviour
{
    public Text modeNameText;

    public GameObject lockIndicator;
    public Text lockTipText;

    public Text countdownHeaderText;
    public Text countdownText;


    public GameObject missionLevelNonCampaign;
    public Image difficultyImage;
    public Sprite[] difficultySprites;
    public Text difficultyDescription;
    public string[] difficultyDescriptionKeys;


    public Button goButton;

    protected EventManager.DisplayEvent theEvent;
    protected LevelDetails level;
    protected int arduousness;

    void Update()
    {
        UpdateCountdown();
        UpdateGoButton();
    }

    void UpdateGoButton()
    {
        if (theEvent != null && level != null)
        {
            int playerScore;
            bool played;

            // The stored arduousness is passed unchanged here, while the entry lookup in Init and
            // the value written in OnGoButtonClick both use arduousness - 1.
            LevelMeta.AvailabilityCode result = (LevelMeta.AvailabilityCode)LevelMeta.CheckLevelAvailability(level, out playerScore, out played, arduousness);
            var lockedByPrereq = (result == LevelMeta.AvailabilityCode.PrereqNotMet);

            // The go button needs the event's time window and an unmet-prerequisite check that
            // passes. The lock indicator follows only the prerequisite result, not the time
            // window.
            goButton.gameObject.SetActive(theEvent.IsInTimeWindow() && !lockedByPrereq);
            lockIndicator.SetActive(lockedByPrereq);
        }
    }

    void UpdateCountdown()
    {
        if (theEvent != null && countdownText != null && countdownHeaderText != null)
        {
            if (theEvent.IsInTimeWindow())
            {
                countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_active_countdown", "Event Ends:");
                countdownText.text = StringUtils.ToTimeString(theEvent.TimeTillEnding());
            }
            else
            {
                countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_inactive_countdown", "Event Begins:");
                countdownText.text = StringUtils.ToTimeString(theEvent.TimeTillActive());
            }
        }
    }

    public void Init(EventManager.DisplayEvent evt, LevelDetails lvl, int ard)
    {
        theEvent = evt;
        level = lvl;
        arduousness = ard;

        // The mode name comes from the event's name key, with an empty default.
        modeNameText.text = LocalizationManager.Instance.GetLocalizedString(theEvent.eventNameKey, string.Empty);

        // Both updaters run at once so the first frame already shows the right countdown and
        // button state.
        UpdateCountdown();
        UpdateGoButton();

        missionLevelNonCampaign.SetActive(level.selectableArduousness);
        if (level.selectableArduousness)
        {
            // Arduousness indexes the sprite array directly. Out-of-range values leave the image
            // as it was, and a null sprite hides it.
            if (arduousness < difficultySprites.Length && arduousness >= 0)
            {
                Sprite difficultyImageSprite = difficultySprites[arduousness];
                if (difficultyImageSprite != null)
                {
                    difficultyImage.gameObject.SetActive(true);
                    difficultyImage.sprite = difficultyImageSprite;
                }
                else
                    difficultyImage.gameObject.SetActive(false);
            }

            if (arduousness < difficultyDescriptionKeys.Length && arduousness >= 0)
            {
                string key = difficultyDescriptionKeys[arduousness];
                // The description falls back to the number itself, so arduousness 2 defaults to
                // "2".
                difficultyDescription.text = LocalizationManager.Instance.GetLocalizedString(key, arduousness.ToString());
            }
        }

        // show lock tip text
        LevelDetails prereqLevel = null;
        LevelDetails.ArduousnessEntry ardEntry;
        // An arduousness entry at index arduousness - 1 supplies overridePrereqKey when that key
        // is set; otherwise level.prereqKey is used. Without an entry, level.prereqKey is looked
        // up directly. If nothing resolves, lockTipText keeps its previous text.
        bool conformToArduousnessData = level.TryGetArduousnessEntryByIndex(arduousness - 1, out ardEntry);
        if( conformToArduousnessData )
        {
            if (ardEntry != null && ardEntry.overridePrereqKey != null)
            {
                prereqLevel = LevelLoader.GetLevelDetailsByKey(ardEntry.overridePrereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
            }
            else if( level.prereqKey != null )
            {
                prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
            }
        }
        else
        {
            prereqLevel = LevelLoader.GetLevelDetailsByKey(level.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
        }

        if (prereqLevel != null)
        {
            // As on the endless button, only the part before the first colon is shown; a name
            // without a colon is shown whole.
            string[] words = prereqLevel.displayName.Split(':');

            if (words.Length >= 2)
            {
                lockTipText.text = words[0];
            }
            else
            {
                lockTipText.text = prereqLevel.displayName;
            }
        }
    }

    public void OnGoButtonClick()
    {
        if (theEvent != null && level != null)
        {
            // The account's difficulty is set to one less than the stored arduousness, and
            // challenge mode is turned off before any window opens.
            AccountManager.Instance.Arduousness = arduousness - 1;
            AccountManager.Instance.ChallengeMode = false;

            LevelLoader.ZoneDetails zd = LevelLoader.GetZoneDetailsFromLevel(level);
            // The zone and level keys are stored as variables of the current scene before the next
            // window is pushed.
            UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewZoneKey", zd.name);
            UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MissionPreviewLevelKey", level.key);

            // Levels with selectable arduousness open difficulty selection first; other levels go
            // straight to mission preview.
            if (level.selectableArduousness)
            {
                UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "DifficultySelectWindow");
            }
            else
            {
                UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "MissionPreview");
            }
        }
    }

}
