/*
 * Touching the button reports its tier number to whoever subscribed to OnSelectedTierChanged.
 */
using UnityEngine;

public class ButtonTier : ButtonBase
{
	public	int	tier;
	public	OnSelectedTierChanged	OnSelectedTierChanged;

	//****************************************************************	
	public override void OnTouch()
	{
		base.OnTouch();

		if (OnSelectedTierChanged != null)
			OnSelectedTierChanged(tier);
	}
}
