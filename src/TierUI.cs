using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display of one tier of a character in the cryo panel: locked, unlocked or selected.
/// </summary>
public class TierUI : MonoBehaviour
{
	/// <summary>
	/// 0-based tier shown here.
	/// </summary>
	public int tier;

	public Text tierLabel;
	public GameObject lockedGroup;
	public GameObject selectedGroup;

	public void Init(CharacterJaltaria character)
	{
		bool unlocked = character.UnlockedTier >= tier;
		if (tierLabel != null)
		{
			tierLabel.text = LocalizationManager.Instance.GetLocalizedString("tier", "Tier") + " " + (tier + 1);
		}
		if (lockedGroup != null)
		{
			lockedGroup.SetActive(!unlocked);
		}
		if (selectedGroup != null)
		{
			selectedGroup.SetActive(unlocked && character.SelectedTier == tier);
		}
	}
}
