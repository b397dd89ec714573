using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Heading of one group of sources in the where-to-find window.
/// </summary>
public class HeaderSourceUI : MonoBehaviour
{
	public Text headerText;

	/// <summary>
	/// key is a localization key; the key itself shows when it has no text.
	/// </summary>
	public void Init(string key)
	{
		headerText.text = LocalizationManager.Instance.GetLocalizedString(key, key);
	}
}
