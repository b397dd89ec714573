/*
 * Fills one recipe entry with an owned-against-required count, coloured green or red, plus a ready
 * marker when Crafter reports the item as ready.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeItemListItem : StatItemListItem
{
	public Text countText;
	public Image craftabilityImg;
	public Sprite readySprite;
	protected string countTextColor;

	public void Init(StatItemJaltaria item, bool isProduct, int count = 1, int reqCount = 0)
	{
		countText.gameObject.SetActive(!isProduct);
		
		// Green when owned is at least required; with the defaults of 1 and 0 it is always green.
		if(count >= reqCount)
		{
			countTextColor = "00ff00ff";
		}
		else
		{
			countTextColor = "ff0000ff";
		}
		// A required count of zero switches to a plain form, so a count of 5 shows "x5"; otherwise
		// owning 3 of 6 shows a red 3 followed by "/6".
		if(reqCount != 0)
		{
			countText.text = "<color=#" + countTextColor + ">" + count.ToString() + "</color>" + "/" + reqCount.ToString();
		}
		else
		{
			countText.text = "x" + count.ToString();
		}

		CraftabilityState craftability = Crafter.GetItemCraftability(item.itemId, false);
		if(craftabilityImg != null)
		{
			craftabilityImg.gameObject.SetActive(false);
			if(craftability == CraftabilityState.READY)
			{
				craftabilityImg.gameObject.SetActive(true);
				craftabilityImg.sprite = readySprite;
			}
		}
		
		Item = item;
	}
}
