/*
 * Shows one reward as an icon and an "x" count.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestRewardListItem : ListItemBase
{
	public Image rewardIcon;
	public Text rewardText;

	public Sprite staminaIcon;
	public Sprite moneyIcon;
	public Sprite premiumIcon;

	public void Init(int itemNo, int itemCount)
	{
		if (rewardText != null)
		{
			// N0 adds group separators and drops decimals; for example, 1500 becomes x1,500 under
			// an English culture.
			rewardText.text = "x" + itemCount.ToString("N0");
		}
		if (rewardIcon != null)
		{
			// Ids -1, -2 and -3 pick the stamina, money and premium sprites. Other ids are looked
			// up, and an unknown id leaves the icon unchanged.
			if (itemNo == -1)
			{
				rewardIcon.sprite = staminaIcon;
			}
			else if (itemNo == -2)
			{
				rewardIcon.sprite = moneyIcon;
			}
            else if (itemNo == -3)
            {
                rewardIcon.sprite = premiumIcon;
            }
			else
			{
				StatItemJaltaria item = InventoryManager.GetItemById(itemNo);
				if (item != null)
				{
					rewardIcon.sprite = item.LootItem.icon;
					rewardIcon.color = item.LootItem.iconColor;
				}
			}
		}
	}
}
