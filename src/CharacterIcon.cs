/*
 * Icon component that draws a character as three images (background, portrait and frame) and tints
 * the portrait and frame by whether the character is unlocked. ApplySource forwards
 * CharacterJaltaria sources to ApplyCharacterJaltaria, which also stores the character for later
 * tooltips.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("TELNEREN/Generic UI/CharacterInfo")]
public class CharacterIcon : IconBase
{
    public Sprite characterFrame;
    public Sprite characterBackground;

    public Color unlockedIconColor = Color.white;
    public Color lockedIconColor = Color.grey;
    public Color unlockedFrameColor = Color.white;
    public Color lockedFrameColor = Color.grey;

    protected CharacterJaltaria characterJaltaria;

    protected override void ApplySource(object _source)
    {
        // Sources that are not a CharacterJaltaria are ignored and leave the icon unchanged.
        if (_source is CharacterJaltaria)
        {
            ApplyCharacterJaltaria(_source as CharacterJaltaria);
        }
    }

    public void ApplyCharacterJaltaria(CharacterJaltaria _characterJaltaria)
    {
        characterJaltaria = _characterJaltaria;

        // A null character hides all three images and leaves their sprites and colours as they
        // were.
        bool newIsEnabled = characterJaltaria != null;

        backgroundImage.gameObject.SetActive(newIsEnabled);
        iconImage.gameObject.SetActive(newIsEnabled);
        frameImage.gameObject.SetActive(newIsEnabled);

        if (newIsEnabled)
        {
            backgroundImage.gameObject.SetActive(true);
            iconImage.gameObject.SetActive(true);
            frameImage.gameObject.SetActive(true);

            iconImage.sprite = characterJaltaria.Meta.Icon;
            frameImage.sprite = characterFrame;
            backgroundImage.sprite = characterBackground;

            // Frame and portrait are tinted separately from the unlock state; the sprites
            // themselves do not change when locked.
            frameImage.color = characterJaltaria.IsUnlocked ? unlockedFrameColor : lockedFrameColor;

            iconImage.color = characterJaltaria.IsUnlocked ? unlockedIconColor : lockedIconColor;
        }
    }

    public override void DisplayToolTip(RectTransform rectOverride = null)
    {
        if (ToolTipManager.Instance != null && characterJaltaria != null)
        {
            isTooltipDisplaying = true;
            // The tooltip is anchored to rectOverride when given, otherwise to this icon's own
            // RectTransform; nothing shows before a character is set.
            ToolTipManager.Instance.ShowToolTip(characterJaltaria, (rectOverride != null ? rectOverride : GetComponent<RectTransform>( )));
        }
    }

}
