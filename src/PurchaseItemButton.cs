/*
 * Touching the button asks the store to buy itemId, and is ignored while the id is negative, as
 * with the default -1.
 */
using UnityEngine;

public class PurchaseItemButton : ButtonBase
{
	public int itemId = -1;

	public override void OnTouch()
	{
		base.OnTouch();
		if (itemId >= 0)
		{
			StoreManager.Instance.PurchaseItem(itemId);
		}
	}
}
