/*
 * Shows one bar segment: SetValue pushes its range and value into a slider and picks the filled or
 * unfilled sprite, and Update pulses the fill alpha while the segment is full.
 */
using UnityEngine.UI;
using UnityEngine;

[ExecuteInEditMode]
public class SegmentedPowerBarChild : MonoBehaviour
{
	//----------------------------------- Datamembers ---------------------------------//
	public	Sprite		filledSprite;
	public	Sprite		unfilledSprite;
	
	public	Slider		slider;
	public	Image		fillImage;
	
	public	float		minValue;
	public	float		maxValue = 1;
	public	float		value = 0.5f;
	protected bool		isFilled;
	protected bool		canBeFilled = true;
	
	public	float		unfilledAlpha = 0.66f;
	public	float		filledMinAlpha = 0.66f;
	public	float		filledMaxAlpha = 1;
	public	float		filledAnimSpeedMult = 1;
	
	//----------------------------------- Properties ----------------------------------//
	public float		MinWidth	{ get { return filledSprite.border.x + filledSprite.border.z; } }
    public bool         CanBeFilled { get { return canBeFilled; } set { canBeFilled = value; } }
	
	//----------------------------------- Methods -------------------------------------//
	
	//--------------------------------//
	private void	Start()
	{
		SetValue(value);
	}
	
	//--------------------------------//
	private void	Update()
	{
		if(isFilled)
		{
			// Alpha follows |sin(t × filledAnimSpeedMult)|, one cycle every π /
			// filledAnimSpeedMult real seconds, so it keeps pulsing while the game is paused.
			fillImage.color = new Color(fillImage.color.r, fillImage.color.g,
					fillImage.color.b, Mathf.Lerp(
						filledMinAlpha, filledMaxAlpha,
						Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * filledAnimSpeedMult))));
		}
		else
		{
			fillImage.color = new Color(fillImage.color.r, fillImage.color.g,
					fillImage.color.b, unfilledAlpha);
		}
	}
	
	//--------------------------------//
	public void		SetValue(float _value)
	{
		if(slider != null)
		{
			slider.minValue = minValue;
			slider.maxValue = maxValue;
			slider.value = value = _value;
			// Full only when filling is allowed and the value reaches maxValue; with a range of 30
			// to 60, a value of 60 or more fills it.
			isFilled = (canBeFilled && value >= maxValue);
			if(isFilled)
				fillImage.sprite = filledSprite;
			else
				fillImage.sprite = unfilledSprite;
		}
	}
}
