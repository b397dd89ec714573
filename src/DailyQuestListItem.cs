/*
 * Shows one quest row: header, description, icon, reward list, and whichever of the claim button,
 * go button, status text or pending marker fits the quest's state. Init fills everything from the
 * quest. The initialized flag lets a claim force a fresh Init on the next Update, so the row
 * reflects the claimed state. The row also re-inits whenever the list shows it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DailyQuestListItem : ListItemBase
{
	public RectTransform questIconFrame;
	public Image questIcon;
	public Text questNameField;
	public Text questDescription;
	public Button claimButton;
	public Button goButton;
	public Text questStatus;
	public Text questPending;
	public DailyQuestRewardList rewardList;
	public GameObject lootIconPrefab; 

	/// <summary>
	/// Created from lootIconPrefab the first time the fallback icon is needed, then reused on later
	/// Init calls.
	/// </summary>
	protected LootIcon lootIcon;
	protected DailyQuests.BaseQuest myQuest;
	protected bool initialized = false;

	public void Init(DailyQuests.BaseQuest quest)
	{
		initialized = true;

		myQuest = quest;
		if (questNameField != null)
		{
			questNameField.text = myQuest.GetFormattedHeaderString();
		}
		if (questDescription != null)
		{
			questDescription.text = myQuest.GetFormattedDescriptionString();
		}
		if (questIcon != null)
		{
			Sprite icon = myQuest.GetIcon();
			if (icon != null)
			{
				questIcon.sprite = icon;
			}
			else
			{
				// When the quest has no icon, the first reward whose id resolves to an inventory
				// item supplies a loot icon in questIconFrame, and the plain image is hidden.
				foreach (KeyValuePair<int, int> pair in myQuest.rewards)
				{
					StatItemJaltaria item = InventoryManager.GetItemById(pair.Key);
					if (item != null)
					{
						if (lootIcon != null)
						{
							lootIcon.Init(item.LootItem, questIconFrame, false);
						}
						else if (lootIconPrefab != null)
						{
							GameObject lootIconObj = (GameObject)GameObject.Instantiate(lootIconPrefab);
							lootIcon = lootIconObj.GetComponent<LootIcon>();
							lootIcon.Init(item.LootItem, questIconFrame, false);
						}
						questIcon.gameObject.SetActive(false);
						break;
					}
				}
			}
		}
		if (myQuest.IsCompleted())
		{
			if (claimButton != null)
			{
				claimButton.gameObject.SetActive(true);
			}
			if (goButton != null)
			{
				goButton.gameObject.SetActive(false);
			}
			if (questStatus != null)
			{
				questStatus.gameObject.SetActive(false);
			}
			if (questPending != null)
			{
				questPending.gameObject.SetActive(false);
			}
		}
		else
		{
			if (claimButton != null)
			{
				claimButton.gameObject.SetActive(false);
			}
			if (goButton != null)
			{
				goButton.gameObject.SetActive(myQuest.HasGoLocation());
			}

			string formattedStatus = myQuest.GetFormattedStatusString();
			// A null status string means there is no progress to show, so the pending marker
			// appears instead.
			if (formattedStatus == null)
			{
				if (questStatus != null)
				{
					questStatus.gameObject.SetActive(false);
				}
				if (questPending != null)
				{
					questPending.gameObject.SetActive(true);
				}
			}
			else
			{
				if (questStatus != null)
				{
					questStatus.text = formattedStatus;
					questStatus.gameObject.SetActive(true);
				}
				if (questPending != null)
				{
					questPending.gameObject.SetActive(false);
				}
			}
		}

		// This runs after the completed and pending branches and overrides them, showing the
		// status text even for completed quests.
		if (myQuest.ShouldAlwaysShowStatus())
		{
			if (questStatus != null)
			{
				string formattedStatus = myQuest.GetFormattedStatusString();
				questStatus.text = formattedStatus;
				questStatus.gameObject.SetActive(true);
			}
			if (questPending != null)
			{
				questPending.gameObject.SetActive(false);
			}
		}

		if (rewardList != null)
		{
			rewardList.UpdateList(myQuest.rewards);
		}
	}

	protected override void Update()
	{
		if (!initialized && myQuest != null)
		{
			Init(myQuest);
		}
		

	}

	public void OnButtonClaim()
	{
		myQuest.ClaimQuest();
		// Clearing the flag makes Update call Init again on the next frame.
		initialized = false;
	}

	public void OnButtonGo()
	{
		myQuest.GoToLocation();
	}

	public override void OnListItemShown()
	{
		if (myQuest != null)
		{
			Init(myQuest);
		}
	}

	public override void OnListItemHidden()
	{
	}
}
