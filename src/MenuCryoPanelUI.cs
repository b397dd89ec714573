/*
 * Runs a character panel window that shows one character's name, level, XP progress, tier stars
 * and four stat bars, plus the cards and coins needed for its next tier, and lets the player
 * switch characters, unlock tiers and open the XP potion popup. Init starts from the manager's
 * selected character and pushes its JSON as "DynamicPreviewChar" for the preview. UpdateDisplay,
 * list selections, tier changes and the stat toggle all redraw through ShowCharacter.
 * ShowCharacter rebuilds every label and then calls UpdateUpgradeStatusInfo, UpdateTierButtonUIs
 * and UpdateCallToAction. Update polls the XP widget and booster button each frame and rebuilds
 * the character list once after UpdateDisplay raises a flag. OnClose commits the displayed
 * character as the selected one and reports it to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class MenuCryoPanelUI : BaseWindow 
{
	/// <summary>
	/// Replaced by ShowCharacter, OnCharacterSelected and OnAccountLoaded, and read by nearly every
	/// updater, several of which do not null-check it.
	/// </summary>
	protected CharacterJaltaria 										displayedCharacter;			///< Character currently being displayed.
	/// <summary>
	/// Copied from the character's SelectedTier in ShowCharacter and reset to -1 in OnDestroy;
	/// UpdateUpgradeStatusInfo offers the unlock group only when this equals the next tier up.
	/// </summary>
	protected int												displayedTier = -1;			///< Used for unlocking / upgrading tiers (or we're viewing an existing tier)

		
	/// Basic Character Info
    public Text 												nameLabel;					///< General Character Info
    public Text 												levelLabel;					///< General Character Info

    /// XP
    public Slider 												xpProgressBar;				///< General XP Info
    public Text 												xpLabel;					///< General XP Info
    public Text 												xpToNextLevel;				///< General XP Info
    public Text 												nextLevelLabel;				///< General XP Info 

    /// Unlock / Tier Up Information
    public Text 												cardsRequiredLabel; 		///< Unlock/ Tier Up Information
    public Text 												upgradeTipLabel;			///< Unlock/ Tier Up Information
    public Text 												upgradeCostLabel;			///< Unlock/ Tier Up Information
    public GameObject 											unlockAvailableGroup; 		///< Unlock/ Tier Up Information
    public GameObject 											unlockUnavailableGroup; 	///< Unlock/ Tier Up Information

    /// General Stats.
    public CharacterStatBar 									healthStatBar;
    public CharacterStatBar 									attackStatBar;
    public CharacterStatBar 									energyStatBar;
    public CharacterStatBar 									armorStatBar;
    /// <summary>
    /// Flipped by OnStatDetailsButtonPressed; while true, ShowCharacter leaves the four stat bars
    /// untouched.
    /// </summary>
    protected bool 												viewingDetailedStats = false;		///< Whether we are viewing our detailed stats.
	
	/// General Calls To Action.
	public CharacterList 										characterList;				///< The list of characters which we can switch between
	/// <summary>
	/// Kept so OnCharacterSelected can clear the previous item's IsSelected before marking the new
	/// one.
	/// </summary>
	protected CharacterListItem 								selectedCharacterListItem;	///< The selected character
	/// <summary>
	/// Raised in UpdateDisplay and consumed once in Update, so the list rebuild runs on the next
	/// frame rather than inside UpdateDisplay.
	/// </summary>
	protected bool 												characterListNeedsUpdate;	///< Flag to indicate that the character list needs an update
    public Image 												unlockCallToActionImage;							///< Indicator for call to action
    /// <summary>
    /// Each entry is re-initialised with the displayed character by UpdateTierButtonUIs.
    /// </summary>
    public TierUI[] 										tierButtonUIs = null;		///< List of all TierUI displays
    public TierDetailsUI 									detailsUI;					///< Details ui
    public Text 											globalPassiveText;			///< Global passive text
    public Text 											superText;					///< Super text
    public Text 											generalDescriptionText;		///< Character description
    public Image 											cardIcon;					///< Card icon
    public Image											XPBoosterButtonImage;		///< Button for where use could use the XP Booster
    public Material											XPButtonActiveMaterial;		///< Material to set button to when potions are available
    public UnityEngine.GameObject							XPWidgetParent;				///< Widget to show/hide. Hide when tier is locked, show otherwise
    protected bool 											detailsUIShown = false; 	///< Flag corresponding to if ui is currently shown. 
    public Image											lockImage;					///< Lock Image
    public GameObject										tierStarsContainer;			///< Tier Star container.
    public Image[]											tierStars;					///< Tier Star List
    /// <summary>
    /// Returned by the preview widget in OnEnable and handed back, then cleared, in OnDisable.
    /// </summary>
    private RawImage[] 										renderTextures = null;		///< Render textures
	
	/// Unlock / Upgrade Status and Other Configuration, mostly Tier Related
	protected int 											requiredCards = int.MaxValue;	///< Required number of cards to go to the current tier.
	/// <summary>
	/// Also int.MaxValue until the first ShowCharacter, so UpgradeTierButtonClicked falls through
	/// to the buy-coins prompt until then.
	/// </summary>
	protected int 											requiredMoney = int.MaxValue;	///< Required number of money to go to the current tier.
	/// <summary>
	/// Inventory item counted by SetXPBoosterButtonMaterial and OnUseXPBoosterClick, and passed to
	/// the potion popup.
	/// </summary>
	public int 												XPPotionItemID = 15001;			///< These are good candidate for editor assignment
	public Color  											unlockedTierColor = Color.yellow;	///< color unlocked tier
	public Color  											lockedTierColor = Color.green;		///< color locked tier.
    #region Updaters
    /// <summary>
	/// Show or hide the XP Widget
	/// </summary>
	public void ShowOrHideXPWidget()
	{
		if(XPWidgetParent != null)
		{
			// Hide this widget when not in the unlocked state.
			XPWidgetParent.gameObject.SetActive (displayedCharacter != null && displayedCharacter.IsUnlocked);
		}
	}

	/// <summary>
	/// Set the XP Booster button material to active material when user has XP boosters in inventory.
	/// </summary>
	public void SetXPBoosterButtonMaterial()
	{
		if(XPBoosterButtonImage != null && XPButtonActiveMaterial != null)
		{
			// The button is highlighted only when at least one potion is owned and the character
			// is below max level; assigning null returns the image to its default UI material.
			if(AccountManager.Instance.GetInventoryQuantityByItemId(XPPotionItemID) > 0 &&
				displayedCharacter.Level < CharacterJaltaria.GetMaxLevel())
			{
				XPBoosterButtonImage.material = XPButtonActiveMaterial;
			}
			else
			{
				XPBoosterButtonImage.material = null;
			}
		}
	}
	#endregion
	#region Overrides
	   // OVERRIDE: BaseWindow
    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        // SELECTED
        characterList.Init();
        // The preview dataset is pushed before base.Init, so it is already in place when the base
        // initialisation runs.
        this.displayedCharacter = CharacterManager.Instance.SelectedCharacter;
        JSONObject json = this.displayedCharacter.ToJSON();
        PushVar("DynamicPreviewChar", json.ToString()); // This is a dataset for the preview window.

        base.Init(f, w, editorMode);

        detailsUI.Hide();
        this.ShowOrHideXPWidget();
        this.SetXPBoosterButtonMaterial();

        if (PreviewCameraParent.Instance != null && PreviewCameraParent.Instance.playerPetPreviewAnchor != null)
        {
            // Sets the pet preview to -1 until ShowCharacter applies the displayed character's
            // equipped pet; OnClose clears the override.
            PreviewCameraParent.Instance.playerPetPreviewAnchor.SetOverridePetID(-1);
        }

        // Paired with RemoveAccountLoadedCallback in OnDestroy.
        AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
    }

    protected void OnEnable()
    {
        // The returned array is kept so OnDisable can pass the same textures back.
        this.renderTextures = SimplePlayerPreviewWidget.WidgetEnableOldStyle(this.gameObject);
    }

    protected void OnDisable()
    {
        SimplePlayerPreviewWidget.WidgetDisableOldStyle(this.renderTextures);
        this.renderTextures = null;
    }
    
    public void UpdateDetailsUI()
    {
        // Details stay hidden whenever no character is displayed, even if the flag is set.
        if (this.detailsUIShown && this.displayedCharacter != null)
        {
            this.detailsUI.Show();
        }
        else
        {
            this.detailsUI.Hide();
        }
    }

    public override void UpdateDisplay(string sceneKey)
    {
        // Records whether the details panel is open now, so the redraw below keeps that state
        // instead of resetting it.
        this.detailsUIShown = this.detailsUI.gameObject.activeSelf;
        this.UpdateDetailsUI();
        if (this.displayedCharacter != null)
        {
            this.ShowCharacter(this.displayedCharacter);
        }

        // Removing before adding keeps exactly one subscription however many times UpdateDisplay
        // runs, because removing a handler that is not subscribed does nothing.
        this.characterList.OnSelected -= this.OnCharacterSelected;
        this.characterList.OnSelected += this.OnCharacterSelected;
        this.characterListNeedsUpdate = true;

        base.UpdateDisplay(sceneKey);
    }

    //----------------------------------------------------------------------------------------------------
    protected override void OnDestroy()
    {
        if (AccountManager.Instance != null)
        {
            AccountManager.Instance.RemoveAccountLoadedCallback(this.OnAccountLoaded);
        }

        // Unsubscribes here too, so a destroyed panel no longer receives list selections.
        this.characterList.OnSelected -= this.OnCharacterSelected;
        this.displayedCharacter = null;
        this.displayedTier = -1;
        base.OnDestroy();
    }

    /// <summary>
    /// Overriden OnClosed Function.
    /// </summary>
    public override void OnClose()
    {
        if (this.displayedCharacter != null)
        {
            // Moves the selection back to the highest unlocked tier, dropping any preview of a
            // locked tier before the choice is committed.
            this.displayedCharacter.SelectTier(this.displayedCharacter.UnlockedTier);

            bool characterSelectionUpdateRequired = false;
            if (CharacterManager.Instance.SelectedCharacter != this.displayedCharacter && this.displayedCharacter.UnlockedTier >= this.displayedCharacter.SelectedTier)
            {
                // Make the displayed character the selected one.
                CharacterManager.Instance.SelectedCharacter = this.displayedCharacter;
                // Reads the property back, so the server is told only if the manager actually
                // accepted the new character.
                if (CharacterManager.Instance.SelectedCharacter == this.displayedCharacter)
                {
                    characterSelectionUpdateRequired = true;
                }
            }

            // Tell the server about the newly selected character.
            if (characterSelectionUpdateRequired)
            {
                ClientRequests.Instance.UpdateCharacter(CharacterManager.Instance.SelectedCharacter);
            }
        }

        if (PreviewCameraParent.Instance != null && PreviewCameraParent.Instance.playerPetPreviewAnchor != null)
        {
            PreviewCameraParent.Instance.playerPetPreviewAnchor.ClearOverridePetID();
        }


        base.OnClose();
    }

    #endregion

    #region Callbacks
    /// <summary>
    /// Called when account is loaded.
    /// </summary>
    protected void OnAccountLoaded()
    {
        // Swaps in the reloaded character object with the same meta id, so the panel does not keep
        // drawing the stale instance; the preview data is then re-pushed and the window refreshed.
        this.displayedCharacter = CharacterManager.Instance.characters[this.displayedCharacter.Meta.id];
        JSONObject json = this.displayedCharacter.ToJSON();
        PushVar("DynamicPreviewChar", json.ToString()); // This is a dataset for the preview window.
        ForceRefresh();
    }
    #endregion 

    #region Events
    private void Update()
    {
        // Polled every frame, so the widget and booster material follow unlocks and inventory
        // changes made elsewhere.
        this.ShowOrHideXPWidget();
        this.SetXPBoosterButtonMaterial();

        if (this.characterListNeedsUpdate)
        {
            // UpdateList returns the item for the displayed character, which is remembered so
            // later selections can deselect it.
            this.selectedCharacterListItem = this.characterList.UpdateList(CharacterManager.Instance.characters, this.displayedCharacter);
            this.characterListNeedsUpdate = false;
            this.UpdateCallToAction();
        }
    }

    private void OnCharacterSelected(ListItemBase listItem)
    {
        if (this.selectedCharacterListItem != null)
        {
            this.selectedCharacterListItem.IsSelected = false;
        }

        this.selectedCharacterListItem = (CharacterListItem)listItem;
        this.selectedCharacterListItem.IsSelected = true;

        this.ShowCharacter(this.selectedCharacterListItem.Character);
        this.displayedCharacter = this.selectedCharacterListItem.Character;
        JSONObject json = this.displayedCharacter.ToJSON();
        PushVar("DynamicPreviewChar", json.ToString()); // This is a dataset for the preview window.
        // The details panel is closed on every character switch.
        this.detailsUI.Hide();
        this.ForceRefresh();
    }

    public void UpgradeTierButtonClicked()
    {
        // Only coins are checked here against the amount UpdateUpgradeStatusInfo stored. The
        // target is one past UnlockedTier, and any negative value maps to 0: unlocked tier 1 gives
        // tier 2, and a locked character gives tier 0.
        if (AccountManager.Instance.GameMoney >= this.requiredMoney)
        {
            int newTier = this.displayedCharacter.UnlockedTier + 1;
            if (this.displayedCharacter.UnlockedTier < 0)
            {
                newTier = 0;
            }
            this.OnSelectedTierChanged(newTier);
        }
        else
        {
            // The shortfall target is stored as a scene variable before the yes/no box appears;
            // choosing yes opens the buy-gold popup through OpenBuyGold.
            UIStateManager.Instance.PushCurrentSceneVar("GameMoneyBuyRequiredCoins", this.requiredMoney.ToString());
            
            string localizedString = LocalizationManager.Instance.GetLocalizedString("loot_error_notenoughgold", "Not enough Coins!");
            localizedString += "\n";
            localizedString += LocalizationManager.Instance.GetLocalizedString("auto_key_would_you_like_to_buy_more_qstn", "Would you like to buy more?");
            MenuUIManager.Instance.ShowYesNoBox(localizedString, new MsgBoxCallback(this.OpenBuyGold), null);
        }
    }

    // Callback for buy gold above ....
    private void OpenBuyGold()
    {
        GameMoneyPopupUI.StartBuyGoldPopup();
    }

    public void OnUseXPBoosterClick()
    {
        if (AccountManager.Instance.GetInventoryQuantityByItemId(this.XPPotionItemID) > 0)
        {
            // The potion id and the character's JSON are pushed as scene variables before the
            // popup window, so it can read them when it opens.
            UIStateManager.Instance.PushCurrentSceneVar("ConsumeXPItemID", this.XPPotionItemID.ToString());
            UIStateManager.Instance.PushCurrentSceneVar("ConsumeXPCharacter", this.displayedCharacter.ToJSON().ToString());
            UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "XPPotionPopup");
        }
        else
        {
            MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_no_xp_booster_available", "No XP boosters in inventory!"), null, false);
        }
    }

    public void OnSelectedTierChanged(int tier)
    {
        // Server notification and disabling the menu player happen only when UnlockTier returns
        // true. Selecting the tier, redrawing and queueing the FighterUnlock popup happen either
        // way.
        if (this.displayedCharacter.UnlockTier(tier))
        {
            // Unlock the character tier, then tell the server about it,
            // this is a character event that requires a character param.
            ClientRequests.Instance.CharacterTierUnlocked(this.displayedCharacter, tier);

            // also, disable the menu player from updating ...
            MenuManager.Instance.Player.okToUpdate = false;
        }

        this.displayedCharacter.SelectTier(tier);
        this.ShowCharacter(this.displayedCharacter);

        Dictionary<string, string> tierUnlockParams = new Dictionary<string, string>();
        tierUnlockParams["FighterUnlockTierChar"] = this.displayedCharacter.ToJSON().ToString();
        // The popup receives the character's JSON taken after the tier change, under the key it
        // reads.
        PopupWindowSequencer.Instance.PushPopup(new PopupWindowSequencer.PopupStackEntry("FighterUnlock", tierUnlockParams));

        this.ForceRefresh();
    }
    #endregion 

    #region Main UI Update Function

    public void ShowCharacter(CharacterJaltaria character)
    {
        this.displayedCharacter = character;
        this.displayedTier = character.SelectedTier;

        // When switching Characters, show the character's equipped pet. Can be negative.
        if (PreviewCameraParent.Instance != null && PreviewCameraParent.Instance.playerPetPreviewAnchor != null)
        {
            // The pet shown is whatever id sits in the character's PET equipment slot.
            PreviewCameraParent.Instance.playerPetPreviewAnchor.SetOverridePetID(this.displayedCharacter.EquippedIds[(int)EquipSlot.PET]);
        }
        
        // Add statscharacter, statweapon
        StatCharacterJaltaria characterStats = character.gameObject.AddComponent<StatCharacterJaltaria>();
        // These stat components are temporary: both are initialised with the zero-based level
        // (level 5 gives 4), read below, and removed before the method returns.
        StatWeaponJaltaria weaponStats = character.gameObject.AddComponent<StatWeaponJaltaria>();
        characterStats.Init(character.Level - 1);
        weaponStats.Init(character.Level - 1);

        // Capture outputs, of game object to aftermath
        Transform weaponDisplay = null;
        // The returned equipment objects and weapon display belong to this call and are destroyed
        // further down.
        List<EquipableJaltaria> items = CharacterStatsWidget.GetStatDataForCharacter
            (character, characterStats, weaponStats, out weaponDisplay);

        // Names ...
        this.nameLabel.text = character.Meta.characterName;
        string description = LocalizationManager.Instance.GetLocalizedString(character.Meta.characterDescriptionKey, string.Empty);
        
        // Retrieve passive/super text
        string globalText = string.Empty;
        // Passive and super texts follow UnlockedTier, not the displayed tier; a missing key shows
        // "None".
        globalText = character.Meta.GetGlobalPassiveDescriptionKey(character.UnlockedTier);
        string superText = character.Meta.GetSpecialDescriptionKey(character.UnlockedTier);
        this.globalPassiveText.text = LocalizationManager.Instance.GetLocalizedString(globalText, "None");
        this.superText.text = LocalizationManager.Instance.GetLocalizedString(superText, "None");
        this.generalDescriptionText.text = description;

        // XP stuff
        int inLevelXP;
        int requiredXP;
        character.LevelProgress(out inLevelXP, out requiredXP);
        // Fraction of the current level completed: 30 of 120 XP sets the slider to 0.25.
        this.xpProgressBar.value = ((float)inLevelXP) / ((float)requiredXP);
        // A negative UnlockedTier marks a locked character: XP fields show "--", the level label
        // is hidden and the lock image replaces the tier stars.
        if (character.UnlockedTier >= 0)
        {
            // XP Label does not have "Level X" appended to it.
            if (this.xpLabel != null)
            {
                this.xpLabel.text = inLevelXP.ToString();
            }

            this.levelLabel.gameObject.SetActive(true);
            this.levelLabel.text = LocalizationManager.Instance.GetLocalizedString("level", "Level") + " " + character.Level.ToString();

            this.lockImage.gameObject.SetActive(false);
            this.tierStarsContainer.SetActive(true);

            // Stars are coloured only when exactly three exist. Star i is lit when i <=
            // UnlockedTier, so tier 1 lights stars 0 and 1 and leaves star 2 in the locked colour.
            if (this.tierStars != null && this.tierStars.Length == 3)
            {
                for (int i = 0; i < this.tierStars.Length; i++)
                {
                    if (i <= character.UnlockedTier)
                    {
                        this.tierStars[i].color = this.unlockedTierColor;
                    }
                    else
                    {
                        this.tierStars[i].color = this.lockedTierColor;
                    }
                }
            }

            if (character.Level < CharacterJaltaria.GetMaxLevel())
            {
                if (this.xpToNextLevel != null)
                {
                    // XP still needed: 120 required with 30 earned shows 90.
                    this.xpToNextLevel.text = (requiredXP - inLevelXP).ToString();
                }

                this.nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_to_level", "To Level") + " " + (character.Level + 1).ToString() + ":";
            }
            else
            {
                if (this.xpToNextLevel != null)
                {
                    this.xpToNextLevel.text = string.Empty;
                }

                this.nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_max_level_reached", "Max level reached!");
            }
        }
        else
        {
            if (this.xpLabel != null)
            {
                this.xpLabel.text = "--";
            }

            if (this.xpToNextLevel != null)
            {
                this.xpToNextLevel.text = "--";
            }

            this.levelLabel.gameObject.SetActive(false);
            this.levelLabel.text = LocalizationManager.Instance.GetLocalizedString("level", "Level") + " --";

            this.lockImage.gameObject.SetActive(true);
            this.tierStarsContainer.SetActive(false);

            this.nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_to_level", "To Level") + " --:";
        }

        // Stats
        if (!this.viewingDetailedStats)
        {
            // Attack is weapon damage scaled by the percentage bonus, truncated, plus the flat
            // bonus: 100 × 1.25 + 10 = 135. Each bar receives the same value as current and
            // maximum.
            int maxHealth = characterStats.maxHealth.IntValue;
            int maxAttack = (int)(weaponStats.GetIntStatValue(StatWeapon.damageLabel).IntValue * (1.0f + characterStats.damageBonus.FloatValue)) + 
                characterStats.damageBonusFlat.IntValue;
            int maxEnergy = characterStats.GetIntStatValue(StatCharacter.maxPowerLabel).IntValue;
            int maxArmor = characterStats.protectionPhysical.IntValue;
            this.healthStatBar.SetValue(maxHealth, maxHealth, CharacterStatsWidget.HEALTH_DIVISOR);
            this.attackStatBar.SetValue(maxAttack, maxAttack, CharacterStatsWidget.ATTACK_DIVISOR);
            this.energyStatBar.SetValue(maxEnergy, maxEnergy, CharacterStatsWidget.ENERGY_DIVISOR);
            this.armorStatBar.SetValue(maxArmor, maxArmor, CharacterStatsWidget.ARMOR_DIVISOR);
        }

        // Destroy weapon display
        if (weaponDisplay != null)
        {
            Destroy(weaponDisplay.gameObject);
        }

        // Destroy items
        foreach (EquipableJaltaria item in items)
        {
            // Unequip first so the item can clean up after itself.
            item.Unequipped();
            Destroy(item.gameObject);
        }

        // Destroy our components
        GameObject.DestroyImmediate(characterStats);
        GameObject.DestroyImmediate(weaponStats);

        
        // Number of cards owned
        int numOwned = AccountManager.Instance.GetInventoryQuantityByItemId(character.Meta.characterCardItemId);

        // The card count drives the requirement labels and the unlock buttons.
        this.UpdateUpgradeStatusInfo(character, numOwned);
        this.UpdateTierButtonUIs(character);
        UpdateCallToAction();
    }

    protected void UpdateTierButtonUIs(CharacterJaltaria character)
    {
        foreach (TierUI tierButtonUI in this.tierButtonUIs)
        {
            // Each tier button reads its state from the character itself.
            tierButtonUI.Init(character);
        }
    }

    protected void UpdateUpgradeStatusInfo(CharacterJaltaria character, int cardCount)
    {
        /// the next tier up.
        int nextTierUp = character.UnlockedTier + 1;
        // Next tier up is UnlockedTier + 1 with negatives clamped to 0. A value of 0 loads the
        // tier-1 fields, 1 loads tier 2 and 2 loads tier 3; any other value, including 3 once
        // UnlockedTier is 2, falls back to the tier-1 fields.
        if (character.UnlockedTier < 0)
        {
            nextTierUp = 0;
        }
        
        // Load from the meta .. .accordingly.
        if (nextTierUp == 2)
        {
            this.requiredCards = character.Meta.tier3UnlockRequirement;
            this.requiredMoney = character.Meta.tier3UnlockCost;
        }
        else if (nextTierUp == 1)
        {
            this.requiredCards = character.Meta.tier2UnlockRequirement;
            this.requiredMoney = character.Meta.tier2UnlockCost;
        }
        else
        {
            this.requiredCards = character.Meta.tier1UnlockRequirement;
            this.requiredMoney = character.Meta.tier1UnlockCost;
        }
        
        // Cards still missing, floored at zero: 20 required with 25 owned gives 0, not -5.
        int cardsRequired = Mathf.Max(0, this.requiredCards - cardCount);
        
        if (character.UnlockedTier >= 2)
        {
            // At the top tier there is no next requirement, so only the owned count is shown.
            this.cardsRequiredLabel.text = cardCount.ToString() + "/--";
        }
        else
        {
            this.cardsRequiredLabel.text = cardCount.ToString() + "/" + this.requiredCards.ToString() + " " + LocalizationManager.Instance.GetLocalizedString("auto_key__disks", "Disks");
        }

        if (this.cardIcon != null)
        {
            LootItem item = LootItem.GetItemById(character.Meta.characterCardItemId);
            this.cardIcon.sprite = LootItem.GetItemIconByName(item.iconName);
        }

        if (character.UnlockedTier >= 2)
        {
            this.upgradeTipLabel.text = LocalizationManager.Instance.GetLocalizedString("key_highest_tier_reached", "Highest Tier reached!");
        }
        else if (nextTierUp != 0)
        {
            // The next tier is shown one-based: internal tier 1 reads "Tier 2".
            this.upgradeTipLabel.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("key_upgrade_tip_upgrade", "You need {0} Cards to upgrade {1} to Tier {2}", new string[] { cardsRequired.ToString(), character.Meta.characterName, (nextTierUp + 1).ToString() });
        }
        else
        {
            this.upgradeTipLabel.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("key_upgrade_tip_unlock", "You need {0} Cards to unlock {1}", new string[] { cardsRequired.ToString(), character.Meta.characterName });
        }

        this.upgradeCostLabel.text = "x" + this.requiredMoney.ToString();

        // The unlock group appears only below the top tier, with enough cards, while the panel is
        // viewing exactly the next tier; coins are checked separately in UpgradeTierButtonClicked.
        if (character.UnlockedTier < 2 && cardCount >= this.requiredCards && this.displayedTier == nextTierUp)
        {
            this.unlockAvailableGroup.SetActive(true);
            this.unlockUnavailableGroup.SetActive(false);
        }
        else
        {
            this.unlockAvailableGroup.SetActive(false);
            this.unlockUnavailableGroup.SetActive(true);
        }
    }

    protected void UpdateTierButton(ButtonTier button, CharacterJaltaria character, int tier, int cardCount, int requiredCards, int requiredMoney)
    {
        // True when the tier is already unlocked. unlockAvailable additionally needs this to be
        // the very next tier with enough cards and coins.
        bool canUnlock = (character.UnlockedTier >= tier);
        bool unlockAvailable = character.UnlockedTier == tier - 1 && cardCount >= requiredCards && AccountManager.Instance.GameMoney >= requiredMoney;

        button.interactable = canUnlock ? true : unlockAvailable;
        // The label reads "Unlock" only for an available but not yet unlocked tier. Unlocked and
        // unreachable tiers show their one-based number.
        button.text = canUnlock || !unlockAvailable ? LocalizationManager.Instance.GetLocalizedString("tier", "Tier") + " " + (tier + 1) : LocalizationManager.Instance.GetLocalizedString("auto_key_unlock", "Unlock");
        // The currently selected tier gets a pale yellow tint; all others are white.
        button.image.color = character.SelectedTier != tier ? Color.white : new Color(240f / 255f, 230f / 255f, 140f / 255f, 1.0f);
    }

    private void OnStatDetailsButtonPressed()
    {
        viewingDetailedStats = !viewingDetailedStats;
        // Redraws so the stat bars follow the new toggle state.
        ShowCharacter(displayedCharacter);
    }

    public void OnWhereToFindClick()
    {
        // The character's card item id is passed as a scene variable for the WhereToFind window to
        // read.
        UIStateManager.Instance.PushCurrentSceneVar("WhereToFindItemID", displayedCharacter.Meta.characterCardItemId.ToString());
        UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "WhereToFind");
    }

    protected void UpdateCallToAction()
    {
        if(this.unlockCallToActionImage != null && this.displayedCharacter != null)
        {
            // The indicator's visibility comes directly from the account manager's tier-unlock
            // check for the displayed character.
            this.unlockCallToActionImage.gameObject.SetActive(AccountManager.Instance.CharacterTierUnlockAvailable(this.displayedCharacter, true));
        }
    }

    #endregion
}
