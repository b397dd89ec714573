/*
 * At start, hides the link-account button once character 7 is unlocked (tier 0 or higher) or the
 * inventory holds enough of item 70007 for that character's tier-0 requirement; if any lookup
 * fails, the button stays visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class NemesisSourceUI : MonoBehaviour {

	public Button linkAccountButton;

	// Use this for initialization
	private void Start() {
		if (linkAccountButton != null) {
			StatItemJaltaria item = InventoryManager.GetItemById(70007);
			CharacterMeta character = CharacterManager.GetCharacterMetaById(7);
			CharacterJaltaria playerCharacter = !CharacterManager.Instance.characters.ContainsKey(7) ? null : CharacterManager.Instance.characters[7];

			if (item != null && character != null && playerCharacter != null) {
				if (playerCharacter.UnlockedTier >= 0 || (AccountManager.Instance.Inventory.ContainsKey(item) && AccountManager.Instance.Inventory[item] >= character.GetUnlockRequirement(0))) {
					linkAccountButton.gameObject.SetActive(false);
				}
			}
		}
	}
}
