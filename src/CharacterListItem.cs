/*
 * List row for one character, with an icon instantiated from a prefab, three tier stars, name and
 * level text, lock and call-to-action images, and a name colour that signals lock, upgrade and
 * selection state. Assigning Character runs SetCharacter, which refreshes every part. Selection is
 * stored on the icon, and setting IsSelected recolours the name. Locked characters show progress
 * toward their tier-1 requirement in card items held in the account inventory, and unlocked ones
 * flag an available tier upgrade. Subclasses can override the text, colour and call-to-action
 * steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CharacterListItem : ListItemBase, IComparable
{
    public RectTransform characterIconFrame;
    public GameObject characterIconPrefab;

    protected CharacterIcon characterIcon;

    public Image lockImage;
    public Image callToActionImage;

    public Text characterName;
    public Text characterLevel;
    public Image[] tierStars;

    public Material lockedMat;

    public Color unlockedTierColor = Color.yellow;
    public Color lockedTierColor = Color.green;
    public Color unlockReadyColor = Color.green;
    public Color selectedNameColor = Color.green;
    public Color unselectedNameColor = Color.grey;
    public Color lockedNameColor = Color.red;

    protected CharacterJaltaria character;
    public CharacterJaltaria Character
    {
        get { return character; }
        set { SetCharacter(value); }
    }

    /// <summary>
    /// Rows order by their characters' own comparison; any other object compares as equal.
    /// </summary>
    public int CompareTo(object obj)
    {
        int ret = 0;
        if (obj is CharacterListItem)
        {
            ret = Character.CompareTo((obj as CharacterListItem).Character);
        }
        return ret;
    }

    protected virtual void SetCharacter(CharacterJaltaria inChar)
    {
        character = inChar;

        if (character != null)
        {
            // The icon is created from the prefab once per row and reinitialised on later
            // assignments.
            if (characterIcon != null)
            {
                characterIcon.Init(character, characterIconFrame, IsSelected);
            }
            else if (characterIconPrefab != null)
            {
                GameObject newIconGo = Instantiate(characterIconPrefab) as GameObject;
                characterIcon = newIconGo.GetComponent<CharacterIcon>();
                characterIcon.Init(character, characterIconFrame, IsSelected);
            }

            if (characterIcon != null)
            {
                // Locked characters draw the portrait with lockedMat; a null material returns the
                // image to its default.
                characterIcon.iconImage.material = (character.IsUnlocked ? null : lockedMat);
            }

            // Stars are coloured only when exactly three are assigned; star i is lit when i is at
            // most UnlockedTier, so UnlockedTier 1 lights the first two.
            if (tierStars != null && tierStars.Length == 3)
            {
                for (int i = 0; i < tierStars.Length; i++)
                {
                    if (i <= character.UnlockedTier)
                        tierStars[i].color = unlockedTierColor;
                    else
                        tierStars[i].color = lockedTierColor;
                }
            }
        }

        UpdateNameText( );
        UpdateLevelText( );
        UpdateCallToAction( );
        UpdateNameColor( );
    }

    #region Overridden Properties

    public override bool IsSelected
    {
        // Without an icon the row always reports unselected, and the setter only recolours the
        // name.
        get { return characterIcon != null && characterIcon.IsSelected; }
        set
        {
            if (characterIcon != null)
            {
                characterIcon.IsSelected = value;
            }
            UpdateNameColor( );
        }
    }

    #endregion

    #region Character Display Text

    protected virtual void UpdateNameText()
    {
        if (characterName != null)
        { 
            if (!character.IsUnlocked)
            {
                int currentDisks = AccountManager.Instance.GetInventoryQuantityByItemId(character.Meta.characterCardItemId);
                // Example: a requirement of 10 with 4 cards leaves 6 needed and the text reads
                // 4/10 Disks; 12 cards clamp to 0 and the text reads Unlock!.
                int numRequired = Mathf.Max(0, (character.Meta.tier1UnlockRequirement - currentDisks));
                if (numRequired == 0)
                {
                    characterName.text = LocalizationManager.Instance.GetLocalizedString("key_unlock_exclaimation", "Unlock!");
                }
                else
                {
                    characterName.text = currentDisks + "/" + character.Meta.tier1UnlockRequirement + " " + LocalizationManager.Instance.GetLocalizedString("auto_key__disks", "Disks") ;
                }
            }
            else if (character.IsUnlocked && AccountManager.Instance.CharacterTierUnlockAvailable(character, false))
            {
                // An unlocked character with a tier upgrade available shows Upgrade! in place of
                // its name.
                characterName.text = LocalizationManager.Instance.GetLocalizedString("key_upgrade_exclaimation", "Upgrade!");
            }
            else
            {	
                characterName.text = character.Meta.characterName;
			}
		}
    }

    protected virtual void UpdateLevelText()
    {
        if (characterLevel != null)
        {
            if (character.IsUnlocked)
            {
                characterLevel.gameObject.SetActive(true);
                characterLevel.text = character.Level.ToString( );
            }
            else
            {
                characterLevel.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Priority runs from the lock state (coloured by whether enough cards are held) to an
    /// available upgrade and then selection, so an upgradable character keeps unlockReadyColor even
    /// when selected.
    /// </summary>
    public virtual void UpdateNameColor()
    {
        if (!character.IsUnlocked)
		{
			int currentDisks = AccountManager.Instance.GetInventoryQuantityByItemId(character.Meta.characterCardItemId);
			int numRequired = Mathf.Max(0, (character.Meta.tier1UnlockRequirement - currentDisks));
			if (numRequired == 0)
			{
				characterName.color = unlockReadyColor;
			}
			else
			{
				characterName.color = lockedNameColor;
			}
		}
        else if (AccountManager.Instance.CharacterTierUnlockAvailable(character, false))
        {
            characterName.color = unlockReadyColor;
        }
        else if (IsSelected)
        {
            characterName.color = selectedNameColor;
        }
        else
        {
            characterName.color = unselectedNameColor;
        }
    }

    #endregion
    /// <summary>
    /// The row reports that it cannot show a tooltip itself; DisplayToolTip hands off to the icon,
    /// anchored to the row's rect.
    /// </summary>
    public override bool CanShowToolTip { get { return false; } }
    public override void DisplayToolTip()
    {
        if(characterIcon != null)
        {
            characterIcon.DisplayToolTip(GetComponent<RectTransform>());
        }
    }

    protected virtual void UpdateCallToAction()
    {
        if (character != null)
        {
            bool isUpgradeReady = AccountManager.Instance.CharacterTierUnlockAvailable(character, false);
            // Locked rows show the lock and hide the call-to-action; unlocked rows hide the lock
            // and show the call-to-action only when a tier upgrade is available.
            if (!character.IsUnlocked)
            {
                if (callToActionImage != null)
                {
                    callToActionImage.gameObject.SetActive(false);
                }
                if (lockImage != null)
                {
                    lockImage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (callToActionImage != null)
                {
                    callToActionImage.gameObject.SetActive(isUpgradeReady);
                }
                if (lockImage != null)
                {
                    lockImage.gameObject.SetActive(false);
                }
            }

            // The name colour is refreshed here too, so it tracks the same unlock and upgrade
            // state.
            UpdateNameColor( );
        }
    }
}
