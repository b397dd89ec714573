/*
 * Fills one row of the mail list from a message: subject, body, date, an opened or unopened
 * envelope icon, the sender label and the attachment rewards. For unread mail, the first
 * attachment that resolves to an inventory item replaces the envelope with a loot icon. That icon
 * is created from the prefab the first time it is needed and reused afterwards. The open and claim
 * buttons pass straight through to the message.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MailMessageListItem : ListItemBase
{
	public Text subject;
	public Text message;
	public Text timeStamp;
	
	public DailyQuestRewardList rewardList;
	public InGameMail.MailMessage mailMessage;
	public Button openButton;
	public Button claimButton;

	public RectTransform iconFrame;
	public Image blankIcon;

	public Sprite openedMailIcon;
	public Sprite unopenedMailIcon;
	
	public Text fromText;

	public GameObject lootIconPrefab;
	protected LootIcon lootIcon;

	public void Init(InGameMail.MailMessage msg)
	{
		this.mailMessage = msg;
		
		subject.text = InGameMail.GetMailSubjectTextString(msg);
		message.text = InGameMail.GetMailMessageTextString(msg);
		timeStamp.text = msg.sentdate.ToShortDateString();

		// A read value above zero counts as opened, and zero or below counts as unopened.
		blankIcon.sprite = msg.read > 0 ? openedMailIcon : unopenedMailIcon;
		blankIcon.gameObject.SetActive(true);
		if (fromText != null) 
		{
			fromText.text = LocalizationManager.Instance.GetLocalizedString("auto_key_jaltaria_team", "JALTARIA Team");
			// Retaliation mail stores JSON in its message body. A non-empty challengerName
			// replaces the default team sender label.
			if (this.mailMessage != null && this.mailMessage.messageType == InGameMail.InGameMailMessageType.PVP_RETALIATE)
			{
				JSONObject jsonObj = new JSONObject(this.mailMessage.message);
				
				if (jsonObj != null) 
				{
					string opponentName = JsonUtils.GetFieldStringFromJSON(jsonObj, "challengerName", string.Empty);
					if (opponentName.Length > 0) 
					{
						fromText.text = opponentName;
					}
				}
			}
		}

		if (rewardList != null) 
		{
			rewardList.UpdateList(msg.attachments);
			if (lootIcon != null)
			{
				lootIcon.gameObject.SetActive(false);
			}

			// Already-read mail keeps the envelope icon even when it has attachments.
			if (msg.read <= 0)
			{
				foreach (KeyValuePair<int, int> msgIdAndCount in msg.attachments)
				{
					StatItemJaltaria currentInventoryItem = InventoryManager.GetItemById(msgIdAndCount.Key);

					if (currentInventoryItem != null)
					{
						if(lootIcon != null)
						{
							lootIcon.Init(currentInventoryItem.LootItem, iconFrame);
							lootIcon.gameObject.SetActive(true);
						}
						else if(lootIconPrefab != null)
						{
							GameObject li = GameObject.Instantiate(lootIconPrefab) as GameObject;
							lootIcon = li.GetComponent<LootIcon>();
							lootIcon.Init(currentInventoryItem.LootItem, iconFrame);
						}

						blankIcon.gameObject.SetActive(false);
						// Only the first attachment found in the inventory is shown.
						break;
					}
				}
			}
		}
	}
	
	public void OnButtonOpen()
	{
		mailMessage.Open();
	}
	
	public void OnButtonClaim()
	{
		mailMessage.ClaimMessage();
	}
}
