/*
 * Fills name, level and tier labels for one character; Init only stores the character, so it must
 * run before UpdateDisplay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CharacterInfoUI : BaseWidgetUI
{
	public Text nameLabel;
    public Text levelLabel;
    public Text tierLabel;

    protected CharacterJaltaria charToShow;

	public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms)
	{
        charToShow = c;
	}

    public override void UpdateDisplay()
    {
        nameLabel.text = charToShow.Meta.characterName;
        levelLabel.text =  LocalizationManager.Instance.GetLocalizedString("level", "Level") + " " + charToShow.Level.ToString();
        // Tier is shown one-based: UnlockedTier 0 displays as Tier 1.
        tierLabel.text = LocalizationManager.Instance.GetLocalizedString("tier", "Tier") + " " + (charToShow.UnlockedTier + 1).ToString();
    }
}
