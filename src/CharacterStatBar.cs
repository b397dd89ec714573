/*
 * Shows one stat as a slider with before, after and change labels, colouring the change red, gray
 * or green and showing an up or down marker. SetValue does all the work. Each UI part is optional
 * and skipped when unassigned, and the change block needs its label and both markers.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterStatBar : MonoBehaviour
{
	public enum Style
	{
		REDUCED,
		UNCHANGED,
		INCREASED,
	};

	public Slider statProgressBar;
	public Text statLabel;
	public Text statChangeLabel;
	public Text statBeforeLabel;
	public RectTransform comparisonUpGadget;
	public RectTransform comparisonDownGadget;

	protected float oldPercentage;
	protected float newPercentage;
	protected Style style;

	public void SetValue(int oldValue, int newValue, int divisor)
	{
		// Float division: old 30, new 45 and divisor 100 give 0.3 and 0.45, INCREASED, and a green
		// "+15". A zero divisor gives infinity or NaN rather than an error.
		oldPercentage = (float)oldValue / divisor;
		newPercentage = (float)newValue / divisor;
		style = oldValue != newValue ? (oldValue < newValue ? Style.INCREASED : Style.REDUCED) : Style.UNCHANGED;

		if (statProgressBar != null)
		{
			statProgressBar.value = newPercentage;
		}

		if (statLabel != null)
		{
			statLabel.text = newValue.ToString();
			// When the value is unchanged and a before label exists, only the before label is
			// shown.
			if (oldValue == newValue && statBeforeLabel != null)
			{
				statLabel.gameObject.SetActive(false);
			}
			else
			{
				statLabel.gameObject.SetActive(true);
			}
		}
		
		if (statBeforeLabel != null)
		{
			statBeforeLabel.text = oldValue.ToString();
		}

		if (statChangeLabel != null && 
			comparisonUpGadget != null && 
			comparisonDownGadget != null)
		{
			string diffText = (newValue - oldValue).ToString();

			switch (style)
			{
			case Style.REDUCED:
				// Written as a minus sign and the positive difference, so going from 45 to 30
				// shows "-15" in red.
				diffText = "-" + (oldValue - newValue).ToString();
				statChangeLabel.color = Color.red;
				comparisonUpGadget.gameObject.SetActive(false);
				comparisonDownGadget.gameObject.SetActive(true);
				break;

			case Style.UNCHANGED:
				diffText = string.Empty;
				statChangeLabel.color = Color.gray;
				comparisonUpGadget.gameObject.SetActive(false);
				comparisonDownGadget.gameObject.SetActive(false);
				break;

			case Style.INCREASED:
				diffText = "+" + diffText;
				statChangeLabel.color = Color.green;
				comparisonUpGadget.gameObject.SetActive(true);
				comparisonDownGadget.gameObject.SetActive(false);
				break;
			}
			statChangeLabel.text = diffText;
		}
	}
}
