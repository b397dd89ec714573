/*
 * Inbox window. The list rebuilds in Update whenever UpdateDisplay or an account load sets
 * mailListNeedsUpdate, and the none label follows whether InGameMail holds any mail. Opening a
 * list item raises InGameMail's event, which this window handles by storing the message ID under
 * MailDisplayMessageID and opening either the retaliation popup or the mail display. The event
 * handler and the account callback are added in Init and removed in OnClose.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MailPanelUI : BaseWindow
{
	public MailMessageList mailMessageList;
	public Text noneText;
	
	protected bool mailListNeedsUpdate;
	
	public override void Init (BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		if(!editorMode)
		{
			mailMessageList.Init();
			// Removing before adding keeps a window initialised more than once from subscribing
			// twice.
			InGameMail.OnMailMessageListItemOpened -= HandleMailMessageListItemOpened;
			InGameMail.OnMailMessageListItemOpened += HandleMailMessageListItemOpened;
			AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
		}

		noneText.text = LocalizationManager.Instance.GetLocalizedString("msg_no_mail", "No mail right now!");
		noneText.gameObject.SetActive(true);

		base.Init (f, w, editorMode);
	}
	
	public override void OnClose ()
	{	
		if(AccountManager.Instance != null)
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);

		InGameMail.OnMailMessageListItemOpened -= HandleMailMessageListItemOpened;
		
		//Clear state so it doesn't carry over to an invalid mail message
		PopVar("MailDisplayMessageID");
		base.OnClose ();
	}
	
	public override void UpdateDisplay (string sceneKey)
	{
		base.UpdateDisplay(sceneKey);
		// Deferred to Update, so several triggers in one frame cause a single rebuild.
		mailListNeedsUpdate = true;
	}
	
	protected void Update()
	{
		if (mailListNeedsUpdate) 
		{
			mailMessageList.UpdateList();
			
			mailListNeedsUpdate = false;

			// The check asks InGameMail again rather than the list, so the label matches the mail
			// store after the refresh.
			if(InGameMail.GetMail().Count <= 0)
			{
				noneText.text = LocalizationManager.Instance.GetLocalizedString("msg_no_mail", "No mail right now!");
				noneText.gameObject.SetActive(true);
			}
			else
				noneText.gameObject.SetActive(false);
		}
	}
	
	public void HandleMailMessageListItemOpened(InGameMail.MailMessage msg)
	{	
		if(msg.messageType == InGameMail.InGameMailMessageType.PVP_RETALIATE)
		{
			//Mark the message as read but don't delete it
			msg.ClaimMessage ();
			// The ID is pushed before the popup opens, so the opened window finds it in UI state
			// when it reads MailDisplayMessageID.
			PushVar("MailDisplayMessageID", msg.messageID.ToString());
			OpenOther ("RetaliatePopup");
		}
		else
		{
			PushVar("MailDisplayMessageID", msg.messageID.ToString());
			OpenOther("MailDisplay");
		}
	}

	private void OnAccountLoaded()
	{
		mailListNeedsUpdate = true;
	}
}
