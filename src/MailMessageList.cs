/*
 * Lists in-game mail. UpdateList refreshes the cached message list from InGameMail before the base
 * class rebuilds the entries, and each entry gets its message by index.
 */
using UnityEngine;
using System.Collections.Generic;

public class MailMessageList : ListBase
{
	List<InGameMail.MailMessage> mailList = new List<InGameMail.MailMessage>();
	
	public override int ListEntryCount
	{
		get
		{
			return mailList.Count;
		}
	}
	
	public override ListItemBase UpdateList ()
	{
		mailList = InGameMail.GetMail();
		return base.UpdateList ();
	}
	
	protected override void InitListEntry (ListItemBase listEntry, int index)
	{
		// Entries must be MailMessageListItem, or the cast throws.
		base.InitListEntry (listEntry, index);
		((MailMessageListItem)listEntry).Init(mailList[index]);
	}
}
