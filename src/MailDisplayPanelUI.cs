/*
 * Shows one mail message picked through UI state. UpdateDisplay reads the ID stored under
 * MailDisplayMessageID and fills the subject, body, date and reward list, then shows either the
 * claim button or the claimed label. Claiming calls the message's ClaimMessage and closes the
 * window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class MailDisplayPanelUI : BaseWindow 
{
	public Text subject;
	public Text message;
	public Text timeStamp;
	
	public DailyQuestRewardList rewardList;
	public InGameMail.MailMessage mailMessage;
	public Button claimButton;
	public Text claimedText;
	
	public override void UpdateDisplay (string sceneKey)
	{
		Dictionary<string, string> uiStateByKey = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		
		string idString = null;
		uiStateByKey.TryGetValue("MailDisplayMessageID", out idString);
		
		int msgId = 0;
		// A missing or non-numeric ID changes nothing, so every field keeps what it showed last.
		if(idString != null && Int32.TryParse(idString, out msgId))
		{
			mailMessage = InGameMail.GetMessageByID(msgId);
			
			subject.text = InGameMail.GetMailSubjectTextString(mailMessage);
			message.text = InGameMail.GetMailMessageTextString(mailMessage);
			timeStamp.text = mailMessage.sentdate.ToShortDateString();
			
			if(rewardList != null)
				rewardList.UpdateList(mailMessage.attachments);
			
			// The button shows only for unclaimed mail that has attachments, and claimedText takes
			// the opposite state, so exactly one of the two is active.
			claimButton.gameObject.SetActive((mailMessage.attachments.Count > 0 && !mailMessage.claimed));
			claimedText.gameObject.SetActive(!claimButton.gameObject.activeSelf);
			
			// Mail with no attachments is claimed as soon as it is displayed, with no button
			// press.
			if(mailMessage.attachments.Count <= 0)
				mailMessage.ClaimMessage();
		}
	}
	
	public void ClickClose()
	{
		base.OnClose();
	}
	
	public void OnButtonClaim()
	{	
		mailMessage.ClaimMessage();
		ClickClose();
	}
}
