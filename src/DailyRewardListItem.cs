/*
 * Draws one day of the daily reward calendar: day number, background, reward icon and quantity,
 * plus claimed and available markers. Setting Item redraws the row. The markers come from
 * AccountManager's reward index and availability.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardListItem : ListItemBase
{
	public CanvasGroup rootGroup;
	public Image backgroundImage;
	public Text dayLabel;
	public RectTransform itemIconFrame;	
	public Text quantityLabel;
	public Image checkMarkImage;
	public Image availableImage;
	public Image availableCorner;
	
	public Sprite highlightedBackgroundSprite;
	public Sprite standardBackgroundSprite;
	public GameObject lootIconPrefab;
	
	protected LootIcon lootIcon;
	
	protected DailyRewardRecord item;
	public DailyRewardRecord Item
	{
		get { return item; }
		set
		{
			item = value;
			Refresh();
		}
	}

	public void Refresh()
	{
		// Unity's overloaded equality treats a destroyed component as null, so a late Refresh
		// exits here.
		if (this == null)
		{
			return;
		}
		dayLabel.text = item.dayOfMonthIndex.ToString();		
		
		// Every seventh day is highlighted; for day 14, (14 - 1) % 7 = 6.
		backgroundImage.sprite = ((item.dayOfMonthIndex - 1) % 7) == 6 ? highlightedBackgroundSprite : standardBackgroundSprite;

		int quantity = item.quantity;
		int itemID = item.itemID;

		LootItem lItem = LootItem.GetItemById(itemID);
		if (lItem != null)
		{
			if (this.lootIcon != null)
			{
				lootIcon.Init(lItem, itemIconFrame, false);
			}
			else if (lootIconPrefab != null)
			{
				GameObject lootIconObj = (GameObject)GameObject.Instantiate(lootIconPrefab);
				lootIcon = lootIconObj.GetComponent<LootIcon>();
				lootIcon.Init(lItem, itemIconFrame, false);
			}
			
			quantityLabel.text = "x" + quantity;
		}

		System.DateTime now = System.DateTime.UtcNow;

		// DailyRewardIndex counts from 0 while days count from 1. With an index of 2, days 1 and 2
		// get check marks, and day 3 is the one that can show as available.
		int dayIndex = AccountManager.Instance.DailyRewardIndex + 1;
		if (checkMarkImage != null)
		{
			checkMarkImage.gameObject.SetActive(item.dayOfMonthIndex < dayIndex);
		}
		if (availableImage != null)
		{
			availableImage.gameObject.SetActive((item.dayOfMonthIndex == dayIndex) && AccountManager.Instance.IsDailyRewardAvailable);
			if (availableCorner != null)
			{
				availableCorner.gameObject.SetActive(availableImage.gameObject.activeSelf);
			}
		}

		// Claimed days are faded to 40% and made non-interactive.
		if (checkMarkImage != null && rootGroup != null)
		{
			rootGroup.alpha = checkMarkImage.gameObject.activeSelf ? 0.4f : 1.0f;
			rootGroup.interactable = !checkMarkImage.gameObject.activeSelf;
		}
	}
}
