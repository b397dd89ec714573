/*
 * Each frame, once the account has loaded, copies the selected character's level, XP progress and
 * icon into whichever of the three UI elements are assigned. Unassigned elements are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuLevelIndicatorUI : MonoBehaviour
{
    public Text levelText;
    public Slider xpSlider;
    public Image charIcon;
	
	int xp;
	int reqXP;
	
	void Update()
	{
		if( AccountManager.Instance != null && AccountManager.Instance.State == AccountManager.AccountManagerState.ACCOUNTMGR_STATE_LOADED )
		{
			if (levelText != null)
			{
				levelText.text = CharacterManager.Instance.SelectedCharacter.Level.ToString();
			}
			
			if (xpSlider != null)
			{
				CharacterManager.Instance.SelectedCharacter.LevelProgress(out xp, out reqXP);
                // Fraction of the current level completed. For example, 150 of 600 XP gives a
                // slider value of 0.25.
                xpSlider.value = (float)xp / (float)reqXP;
			}
			
			if (charIcon != null)
			{
                charIcon.sprite = CharacterManager.Instance.SelectedCharacter.Meta.Icon;
			}
		}
	}
}
