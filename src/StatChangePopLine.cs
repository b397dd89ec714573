using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One line popped in by CharacterStatChangePopper, e.g. "Health: +25".
/// </summary>
public class StatChangePopLine : MonoBehaviour
{
	public Text lineText;

	public void SetText(string text)
	{
		if (lineText != null)
		{
			lineText.text = text;
		}
	}
}
