/*
 * One row in an equipment inventory list. Each time the item changes, the row rebuilds its info
 * group from the item's equipable JSON: attack for weapons, defense for armor, otherwise a
 * description. It also rebuilds the element icon, damage type text, equip or unequip button
 * visibility, the required-level label, the item type text and the comparison arrows against the
 * item in ContextSlot. Equip clicks go through the base onSelected callback and unequip clicks
 * through the static onEquipItemUnequipped event; both disable their button until Init re-enables
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EquipInventoryListItem : InventoryListItem
{
    public Text elementText;
    public Image elementIcon;
    public EquipListEntryInfoGroup attackInfo;
    public EquipListEntryInfoGroup defenseInfo;
    public EquipListEntryInfoGroup itemInfo;
    public GameObject equipIndicator;
    public Button equipButton;
    public Button unequipButton;
    public Text equipButtonText;
    public Image equipButtonImage;
    public Sprite equipButtonActiveSprite;
    public Sprite equipButtonInactiveSprite;

    public Sprite fireElementalType;
    public Sprite iceElementalType;
    public Sprite electricalElementalType;
    public Sprite windElementalType;
    public Sprite earthElementalType;
    public Sprite poisonElementalType;
    public Sprite lightElementalType;
    public Sprite darkElementalType;

    public Text itemTypeText;

    public Image comparisonUpIndicator;
    public Image comparisonDownIndicator;
    public Image comparisonSameIndicator;

    /// <summary>
    /// Static, so one subscriber receives unequip clicks from every row.
    /// </summary>
    public static OnEquipInventoryListItem onEquipItemUnequipped;

    public override void Init(StatItemJaltaria item, bool showSellValues, int count=1, bool selected=false, bool showCTA=true, EquipSlot contextSlot = EquipSlot.NONE, bool allowUnequipButton = false)
    {
        base.Init( item, showSellValues, count, selected, showCTA,contextSlot,allowUnequipButton );
        // Both buttons are made clickable again because the click handlers disable them.
        equipButton.interactable = true;
        unequipButton.interactable = true;
    }

    protected override void OnStatItemChanged()
    {
        base.OnStatItemChanged();
        UpdateInfoGroup();
        UpdateDamageElementIcon();
        UpdateDamageTypeText();
        UpdateEquippedIndicator();
        UpdateEquipButton();
    }

    public override bool ShouldShowCTA()
    {
        // The call-to-action appears only when the item is flagged new and ShowCTA is set.
        return AccountManager.Instance.ItemIsOLNew(Item.itemId) && ShowCTA;
    }

    protected void UpdateEquipButton()
	{
        // check if the required level is met
        if (Item.requiredLevel.GetAsInt().IntValue > CharacterManager.Instance.SelectedCharacter.Level)
		{
            // A required level above the character's level shows that level with the inactive
            // sprite; required 10 at level 8 shows "Level: 10".
            equipButtonText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("btn_req_level", "Level: {0}", new object[] {Item.requiredLevel.GetAsInt().IntValue.ToString()});
            equipButtonImage.sprite = equipButtonInactiveSprite;
        }
        else
        {
            equipButtonText.text = LocalizationManager.Instance.GetLocalizedString("btn_equip", "Equip");
            equipButtonImage.sprite = equipButtonActiveSprite;
        }
    }

    protected void UpdateEquippedIndicator()
    {
        // While a GameManager instance exists, the indicator and both buttons stay hidden.
        if (GameManager.Instance != null)
        {
            equipIndicator.SetActive(false);
            equipButton.gameObject.SetActive(false);
            unequipButton.gameObject.SetActive(false);
        }
        else
        {
            equipIndicator.SetActive(false);
            equipButton.gameObject.SetActive(false);
            unequipButton.gameObject.SetActive(false);

            CharacterJaltaria character = CharacterManager.Instance.SelectedCharacter;
            if (EquipableJaltaria.IsEquipable(Item.itemId))
            {
                int equippedCount = character.GetEquippedCountForItemID(Item.itemId);
                int maxEquipCount = AccountManager.Instance.GetInventoryQuantityByItemId(Item.itemId);

                // Unequip is shown only when unequipping is allowed, at least one copy is equipped
                // and the row is selected. Otherwise, equip is offered while fewer copies are
                // equipped than owned; owning 2 with 1 equipped shows equip.
                if ((AllowUnequipButton) && (equippedCount > 0) && (isSelected))
                {
                    equipIndicator.SetActive(true);
                    unequipButton.gameObject.SetActive(true);
                }
                else if (equippedCount < maxEquipCount)
                {
                    equipButton.gameObject.SetActive(true);
                }
            }
        }
    }

    protected void UpdateDamageTypeText()
    {
        bool bShow = false;

        JSONObject json = EquipableJaltaria.GetEquipableJSONById(Item.itemId);
        if( json != null )
        {
            string damageTypeString = JsonUtils.GetFieldStringFromJSON(json, "damageType", string.Empty);
            // The damage type string is parsed with NONE passed as the fallback. The localization
            // key is built from the lowercased string, and the result is shown uppercased.
            StatWeapon.DamageTypes type = StatBase.ConvertStringToEnumType<StatWeapon.DamageTypes>(damageTypeString, StatWeapon.DamageTypes.NONE);

            if (type != StatWeapon.DamageTypes.NONE)
            {
                elementText.text = LocalizationManager.Instance.GetLocalizedString( "damage_" + damageTypeString.ToLower(), type.ToString()).ToUpper();
                bShow = true;
            }
        }

        // only show element text if weapon has element !
        elementText.gameObject.SetActive(bShow);
    }

    protected void UpdateDamageElementIcon()
    {
        StatWeaponJaltaria.DamageElements element = StatWeaponJaltaria.DamageElements.NONE;

        JSONObject json = EquipableJaltaria.GetEquipableJSONById(Item.itemId);
        if(json != null)
        {
            string elementString = JsonUtils.GetFieldStringFromJSON( json, "damageElement", string.Empty );
            element = (StatWeaponJaltaria.DamageElements)StatBase.ConvertStringToEnumType<StatWeaponJaltaria.DamageElements>(elementString, StatWeaponJaltaria.DamageElements.NONE);
        }

        // The icon is enabled first, and the switch hides it again for NONE or any element without
        // its own case.
        elementIcon.gameObject.SetActive(true);
        switch (element)
        {
            case StatWeaponJaltaria.DamageElements.FIRE:
                elementIcon.sprite = fireElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.ICE:
                elementIcon.sprite = iceElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.ELECTRICAL:
                elementIcon.sprite = electricalElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.WIND:
                elementIcon.sprite = windElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.EARTH:
                elementIcon.sprite = earthElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.POISON:
                elementIcon.sprite = poisonElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.LIGHT:
                elementIcon.sprite = lightElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.DARK:
                elementIcon.sprite = darkElementalType;
                break;
            case StatWeaponJaltaria.DamageElements.NONE:
            default :
                elementIcon.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Returns an empty string for NONE or any class without a case.
    /// </summary>
    protected string GetDamageClassString( StatWeaponJaltaria.DamageClasses dmgC )
    {
        string toReturn = string.Empty;
        switch(dmgC)
        {
            case StatWeaponJaltaria.DamageClasses.CRUSHING:
                toReturn = LocalizationManager.Instance.GetLocalizedString("damage_crushing", "Crushing");
                break;
            case StatWeaponJaltaria.DamageClasses.SLASHING:
                toReturn = LocalizationManager.Instance.GetLocalizedString("damage_slashing", "Slashing");
                break;
            case StatWeaponJaltaria.DamageClasses.PIERCING:
                toReturn = LocalizationManager.Instance.GetLocalizedString("damage_piercing", "Piercing");
                break;
        }

        return toReturn;
    }

    protected void UpdateInfoGroup()
    {
        if (Item.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(Item.itemId, EquipableType.WEAPON))
        {
            attackInfo.gameObject.SetActive(true);
            defenseInfo.gameObject.SetActive(false);
            itemInfo.gameObject.SetActive(false);

            string typeStr = string.Empty;
            int dmg = 0;
            string atkAndMulti = "0";
            JSONObject equipJson = EquipableJaltaria.GetEquipableJSONById(Item.itemId);
            if (equipJson != null)
            {
                typeStr = JsonUtils.GetFieldStringFromJSON( equipJson, "damageClass", string.Empty );
                StatWeaponJaltaria.DamageClasses dmgC = StatBase.ConvertStringToEnumType<StatWeaponJaltaria.DamageClasses>(typeStr, StatWeaponJaltaria.DamageClasses.NONE);
                typeStr = GetDamageClassString(dmgC);

                // Base damage is read from the JSON field named by the weapon damage label. A
                // positive critical bonus is shown as a yellow multiplier of bonus + 1, so 25 with
                // bonus 1 shows "25 x2".
                dmg = JsonUtils.GetFieldIntFromJSON(equipJson, StatWeapon.damageLabel.name, 0);
                atkAndMulti = dmg.ToString();

                int bonusMulti = 0;
                bonusMulti = JsonUtils.GetFieldIntFromJSON(  equipJson, StatWeaponJaltaria.bonusCriticalHitsLabel.name, 0 );

                if (bonusMulti > 0)
                {
                    atkAndMulti += " <color=#ffff00ff>x" + (bonusMulti + 1) + "</color>";
                }
            }

            attackInfo.Init("ATK", atkAndMulti, typeStr);
        }
        else if (Item.LootItem.type == LootItem.ItemType.EQUIPABLE && EquipableJaltaria.IsEquipableOfType(Item.itemId, EquipableType.ARMOR))
        {
            attackInfo.gameObject.SetActive(false);
            defenseInfo.gameObject.SetActive(true);
            itemInfo.gameObject.SetActive(false);

            int bonusDef = 0;

            JSONObject equipJson = EquipableJaltaria.GetEquipableJSONById(Item.itemId);
            if (equipJson != null)
            {
                JSONObject bufGroups = equipJson.GetField("bufGroups");
                if (bufGroups != null)
                {
                    // The break leaves only the inner bufs loop, so a later group with a physical
                    // protection buf overwrites an earlier value. The shown value comes from the
                    // last such group.
                    foreach( var bufGroup in bufGroups.list )
                    {
                        JSONObject bufs = bufGroup.GetField( "bufs" );
                        if( bufs != null )
                        {
                            foreach (var buf in bufs.list)
                            {
                                if (StatCharacter.protectionPhysicalLabel.name == JsonUtils.GetFieldStringFromJSON(buf, "stat", string.Empty))
                                {
                                    bonusDef = JsonUtils.GetFieldIntFromJSON(buf, "value", 0);
                                    break;
                                }
                            }
                        }

                    }
                }
            }

            // A single space counts as a non-empty type in EquipListEntryInfoGroup.Init, so the
            // defense texts are not hidden.
            defenseInfo.Init("DEF", bonusDef.ToString(), " ");
        }
        else
        {
            attackInfo.gameObject.SetActive(false);
            defenseInfo.gameObject.SetActive(false);
            itemInfo.gameObject.SetActive(false);

            string description = string.Empty;

            // Localization is skipped only for an exactly empty description key.
            if (Item.LootItem.descriptionKey != string.Empty)
            {
                description = LocalizationManager.Instance.GetLocalizedString(Item.LootItem.descriptionKey, string.Empty);
            }

            itemInfo.Init( string.Empty, "0", description );

        }

        UpdateItemTypeText();
        UpdateComparisonIndicators();
    }

    private void UpdateItemTypeText()
    {
        if (itemTypeText == null)
            return;

        itemTypeText.text = Item.LootItem.GetItemTypeString();
    }

    public void EquipButtonClick()
    {
        equipButton.interactable = false; // make it non-clickable
        onSelected(this);
    }

    public void UnequipButtonClick()
    {
        unequipButton.interactable = false; // make it non-clickable
        if (onEquipItemUnequipped != null)
            onEquipItemUnequipped(this);
    }

    public void UpdateComparisonIndicators()
    {
        if( comparisonUpIndicator != null && comparisonDownIndicator != null && comparisonSameIndicator != null )
        {
            comparisonUpIndicator.gameObject.SetActive(false);
            comparisonDownIndicator.gameObject.SetActive(false);
            comparisonSameIndicator.gameObject.SetActive(true);

            if( EquipableJaltaria.IsEquipable( Item.itemId ) && ContextSlot != EquipSlot.NONE )
            {
                // EquippedIds is indexed by the slot's integer value.
                int equippedItemId = CharacterManager.Instance.SelectedCharacter.EquippedIds[(int)ContextSlot];

                // The sign of the score picks the up, down or same arrow. Items that are not
                // equipable, or rows with no context slot, keep "same".
                int score = EquipableJaltaria.CompareEquipables(Item.itemId, equippedItemId);

                if (score > 0)
                {
                    comparisonUpIndicator.gameObject.SetActive(true);
                    comparisonDownIndicator.gameObject.SetActive(false);
                    comparisonSameIndicator.gameObject.SetActive(false);
                }
                else if (score < 0)
                {
                    comparisonUpIndicator.gameObject.SetActive(false);
                    comparisonDownIndicator.gameObject.SetActive(true);
                    comparisonSameIndicator.gameObject.SetActive(false);
                }
                else
                {
                    comparisonUpIndicator.gameObject.SetActive(false);
                    comparisonDownIndicator.gameObject.SetActive(false);
                    comparisonSameIndicator.gameObject.SetActive(true);
                }
            }
        }
    }
}
