/*
 * Shows a character's progress within the current level and the total XP in the saved loot. Init
 * must run first, because UpdateDisplay reads the character it stores.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class XPPanelUI : BaseWidgetUI 
{
	public Slider xpProgressBar;
	public Text xpToNextLevel;
	public Text nextLevelLabel;
	public Text xpValue;
	
#region internal
	protected CharacterJaltaria charToShow;

#endregion
	
	public override void Init(CharacterJaltaria c, LevelDetails l, Dictionary<string, string> parms)
	{
		charToShow = c;
	}
	
	public override void UpdateDisplay()
	{
		int curLevelXP;
		int maxLevelXP;
	
		charToShow.LevelProgress(out curLevelXP, out maxLevelXP);

		// Fraction of the current level done, such as 250 of 1000 XP giving a bar value of 0.25.
		xpProgressBar.value = ((float)curLevelXP / (float)maxLevelXP);

		if (charToShow.Level < CharacterJaltaria.GetMaxLevel()) {
			xpToNextLevel.text = (maxLevelXP - curLevelXP).ToString();
			nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_to_level", "To Level") + " " + (charToShow.Level + 1).ToString() + ":";
		} else {
			xpToNextLevel.text = string.Empty;
			nextLevelLabel.text = LocalizationManager.Instance.GetLocalizedString("key_max_level_reached", "Max level reached!");
		}

		int xpEarned = 0;
		// Adds up the counts of XP-type saved loot results, so two results of 50 and 30 show
		// "+80".
		for (int i = 0; i < LootManager.Instance.SavedLoot.Count; i++) {
			LootTable.LootResult loot = LootManager.Instance.SavedLoot[i];
			LootItem item = loot.LootItem;
			if (item.type == LootItem.ItemType.XP) {
				xpEarned += LootManager.Instance.SavedLoot[i].count;
			}
		}
		xpValue.text = "+" + xpEarned;
	}	
}
