/*
 * Variant of the character row for mission previews. The name always shows the character's name,
 * its colour depends only on lock and selection, and the lock state toggles levelParent instead of
 * the call-to-action image.
 */
using UnityEngine;

public class CharacterListItem_missionpreview : CharacterListItem
{
    public GameObject levelParent;

    public override void UpdateNameColor()
    {
        // Unlike the base row, card counts and available upgrades do not affect the colour.
        if (!character.IsUnlocked)
		{
            characterName.color = lockedNameColor;
		}
        else 
        {
            if (IsSelected)
            {
                characterName.color = selectedNameColor;

            }
            else
            {
                characterName.color = unselectedNameColor;
            }
        }
    }

    protected override void UpdateNameText()
    { 
        characterName.text = character.Meta.characterName;
    }

    protected override void UpdateCallToAction()
    {
        if (character != null)
        {
            AccountManager.Instance.CharacterTierUnlockAvailable(character, false);
            if (!character.IsUnlocked)
            {
                if (lockImage != null)
                {
                    lockImage.gameObject.SetActive(true);
                }
                if (levelParent != null)
                {
                    // Locked characters hide the whole level group, and unlocked ones show it
                    // again.
                    levelParent.gameObject.SetActive(false);
                }
            }
            else
            {
                if (lockImage != null)
                {
                    lockImage.gameObject.SetActive(false);
                }
                if (levelParent != null)
                {
                    levelParent.gameObject.SetActive(true);
                }
            }

            UpdateNameColor();
        }
    }
}
