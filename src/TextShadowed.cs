using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text drawn over a copy of itself that serves as its shadow; both always show the same string.
/// </summary>
public class TextShadowed : MonoBehaviour
{
	public Text mainText;
	public Text shadowText;

	public string text
	{
		get { return mainText != null ? mainText.text : string.Empty; }
		set
		{
			if (mainText != null)
			{
				mainText.text = value;
			}
			if (shadowText != null)
			{
				shadowText.text = value;
			}
		}
	}
}
