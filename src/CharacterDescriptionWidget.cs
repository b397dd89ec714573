/*
 * Shows a character's name and its tier-specific passive and super ability texts. The character is
 * rebuilt each time from a JSON value in the UI state, on a temporary GameObject that this widget
 * owns and destroys.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CharacterDescriptionWidget : BaseWidget
{
	public Text nameLabel;
	public Text globalPassiveLabel;
	public Text superAbilityLabel;

	protected CharacterJaltaria charToShow;
	protected GameObject chrGO;

	//****************************************************************	
	public void OnDestroy()
	{
		if (chrGO != null)
			Destroy(chrGO);
	}

	//****************************************************************	
	public override void UpdateDisplay(Dictionary<string, string> uiState)
	{
		// The previous holder object is destroyed on every update. When the state lacks the key,
		// the labels keep their old text.
		if (chrGO != null)
			Destroy(chrGO);

		if (uiState != null && uiState.ContainsKey("CharacterDescriptionChar"))
		{
			chrGO = new GameObject();
			// FromJSON needs a host GameObject, so a new one is made per update and destroyed on
			// the next update or in OnDestroy.
			charToShow = CharacterJaltaria.FromJSON(chrGO, new JSONObject(uiState["CharacterDescriptionChar"], false));

			nameLabel.text = charToShow.Meta.characterName;
			string description = LocalizationManager.Instance.GetLocalizedString(charToShow.Meta.characterDescriptionKey, string.Empty);

			string globalPassive   = string.Empty;
			string superAbility    = string.Empty;

			// Both description keys depend on UnlockedTier, so the shown texts change as the
			// character is upgraded.
			globalPassive   = charToShow.Meta.GetGlobalPassiveDescriptionKey(charToShow.UnlockedTier);
			superAbility    = charToShow.Meta.GetSpecialDescriptionKey(charToShow.UnlockedTier);

			// A missing passive text falls back to the character's general description. A missing
			// super ability text shows "None".
			globalPassiveLabel.text    = LocalizationManager.Instance.GetLocalizedString(globalPassive, description);			
			superAbilityLabel.text     = LocalizationManager.Instance.GetLocalizedString(superAbility,  "None");
		}
	}
}
