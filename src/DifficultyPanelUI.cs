/*
 * Drives one difficulty option for the level named by the MissionPreviewLevelKey scene variable.
 * It shows that level's key loot for this difficulty, keeps the locked state current and handles
 * the panel's buttons. Update and both click handlers recheck availability with
 * difficultyLevelValue. The panel locks when the difficulty has no arduousness entry (unless it is
 * marked normal) or when the prerequisite is unmet. Selecting an available difficulty stores it on
 * the account and pushes either the normal or the challenge mission preview window.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DifficultyPanelUI : MonoBehaviour
{
    /// <summary>
    /// When true, the arduousness-entry lookup is ignored and only a PrereqNotMet result can lock
    /// the panel.
    /// </summary>
    public bool normalDifficulty = false;

    /// <summary>
    /// This index is used for the loot stats, the arduousness entry and the availability check, and
    /// it is the value stored in Arduousness on selection.
    /// </summary>
    public int difficultyLevelValue = -1;

    public GameObject[] lockedContent;
    public Text lockDescriptionText;
    public RectTransform lootIconFrame;
    public GameObject lootIconPrefab;
    public Text lootCount;
    public Button unlockButton;
    public Button lockButton;

    protected LootIcon lootIcon = null;

    protected string levelKey;
    protected LevelDetails lvlD;
    protected int notAvailabilityReason;

    #region Unity lifecycle

    // Use this for initialization
    void Start()
    {
        levelKey = UIStateManager.Instance.GetCurrentSceneVar("MissionPreviewLevelKey");
        // Details are fetched at MAX_DIFF, and the specific difficulty is applied later through
        // difficultyLevelValue.
        lvlD = LevelLoader.GetLevelDetailsByKey(levelKey, AccountManager.LevelDifficulty.MAX_DIFF);

        if(lootCount != null)
        {
            lootCount.gameObject.SetActive(false);
        }
        

        // get the key loot and display it first.
        if (lvlD != null)
        {
            // Only the first key-loot entry whose item InventoryManager.GetItemById finds gets an
            // icon, and the loop breaks right after it.
            var diffLootchances = lvlD.getLootStatsAtDifficulty(difficultyLevelValue);            
            foreach (KeyValuePair<int, LootTable.LootResultStats> entry in diffLootchances)
            {
                LootTable.LootResultStats lootStats = entry.Value;
                StatItemJaltaria statItem = InventoryManager.GetItemById(lootStats.itemId);
                if (statItem != null && lootStats.isKeyLoot)
                {
                    if (lootIcon != null)
                    {
                        lootIcon.Init(statItem.LootItem, lootIconFrame, false);
                    }
                    else if (lootIconPrefab != null)
                    {
                        // The icon is instantiated from the prefab and kept in lootIcon.
                        GameObject lootIconGO = (GameObject)GameObject.Instantiate<GameObject>(lootIconPrefab);
                        lootIcon = lootIconGO.GetComponent<LootIcon>();
                        lootIcon.Init(statItem.LootItem, lootIconFrame, false);
                    }
                    break;
                }   
            }
        }   
    }

    void ShowOrHideLockedStuff(bool show)
    {
        // The two buttons are always opposite: locked enables the lock button and disables the
        // unlock button, and each object in lockedContent follows the locked state.
        unlockButton.interactable = !show;
        lockButton.interactable = show;

        foreach (GameObject g in lockedContent)
        {
            g.SetActive(show);
        }
    }

    // Update is called once per frame
    void Update()
    {   
        if(lvlD != null)
        {           
            int playerScore;
            bool played;
            // Availability is rechecked every frame so the panel follows changes without
            // reopening. Only PrereqNotMet marks the panel locked here.
            notAvailabilityReason = LevelMeta.CheckLevelAvailability(lvlD, out playerScore, out played, difficultyLevelValue);

            LevelDetails.ArduousnessEntry arduousnessEntry;
            bool unlocked = lvlD.TryGetArduousnessEntryByIndex(difficultyLevelValue, out arduousnessEntry);

            // A difficulty that has an arduousness entry, or is marked normal, stays unlocked
            // unless the prerequisite check fails.
            if (normalDifficulty || unlocked)
            {
                if (notAvailabilityReason == (int)LevelMeta.AvailabilityCode.PrereqNotMet)
                {
                    LevelDetails prereq = null;

                    // A non-null overridePrereqKey on the arduousness entry takes precedence over
                    // the level's own prereqKey when naming the requirement.
                    if (arduousnessEntry != null && arduousnessEntry.overridePrereqKey != null)
                    {
                        prereq = LevelLoader.GetLevelDetailsByKey(arduousnessEntry.overridePrereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
                    }
                    else if (lvlD.prereqKey != null)
                    {
                        prereq = LevelLoader.GetLevelDetailsByKey(lvlD.prereqKey, AccountManager.LevelDifficulty.MAX_DIFF);
                    }
                    
                    if(prereq != null)
                    {
                        lockDescriptionText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("msg_short_diff_locked_prereq_desc", "Requires: {0}", new object[] {
                            prereq.displayName
                        });
                    }
                    else
                    {
                        // If neither key resolves to level details, the generic unavailable text
                        // is shown instead of a named requirement.
                        lockDescriptionText.text = LocalizationManager.Instance.GetLocalizedString("msg_short_diff_locked_desc", "Difficulty Unavailable");
                    }

                    ShowOrHideLockedStuff(true);
                }
                else
                {
                    ShowOrHideLockedStuff(false);
                }
            }
            else
            {
                // A difficulty that is not marked normal and has no arduousness entry is locked,
                // whatever the availability code says.
                lockDescriptionText.text = LocalizationManager.Instance.GetLocalizedString("msg_short_diff_locked_desc", "Difficulty Unavailable");
                ShowOrHideLockedStuff(true);
            }
        }
    }
    #endregion

    #region Event handlers
    public void OnSelectDifficultyClick()
    {
        if (lvlD != null)
        {
            int playerScore;
            bool played;
            // Availability is checked again on click instead of reusing the value from the last
            // frame. Only PrereqNotMet blocks selection.
            notAvailabilityReason = LevelMeta.CheckLevelAvailability(lvlD, out playerScore, out played, difficultyLevelValue);

            if (notAvailabilityReason != (int)LevelMeta.AvailabilityCode.PrereqNotMet)
            {
                // The chosen difficulty is stored on the account before the preview window opens,
                // and ChallengeMode decides between the MissionPreview and VSMissionPreview
                // windows.
                AccountManager.Instance.Arduousness = difficultyLevelValue;
                if(!AccountManager.Instance.ChallengeMode)
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "MissionPreview");
                else
                    UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "VSMissionPreview");
            }
            else
            {                
                LevelMeta.ShowNotAvailableReason(notAvailabilityReason, lvlD, difficultyLevelValue);
            }
        }
        else
        {
            // Without level details no availability can be checked, so a generic locked message is
            // shown.
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_difficulty_locked", "This difficulty is locked for this level!"));
        }
    }

    public void OnLockedClick()
    {
        int playerScore;
        bool played;
        notAvailabilityReason = LevelMeta.CheckLevelAvailability(lvlD, out playerScore, out played, difficultyLevelValue);

        if (lvlD != null)
        {
            // Shows the reason from the fresh availability check for this difficulty.
            LevelMeta.ShowNotAvailableReason(notAvailabilityReason, lvlD, difficultyLevelValue);
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_difficulty_locked", "This difficulty is locked for this level!"));
        }
    }
    #endregion
}
