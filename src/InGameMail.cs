/*
 * Keeps the player's mail in a static list that LoadMessages rebuilds from a JSON payload. The
 * MailMessage constructor parses each entry, and the list is sorted unclaimed first, then unread,
 * then newest. GetMail filters that list into the mailbox view: NORMAL and PVP_RETALIATE messages
 * always, other types only once read is nonzero. CheckForAlertMessage scans the full list for an
 * unread message of a given special type and acts on the first match by claiming it, opening it or
 * pushing a popup. Claiming and reading raise the local read counter and send a request whose
 * reply is passed to AccountManager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class InGameMail
{
	public enum InGameMailMessageType
	{
		NORMAL,
		END_OF_MISSION,
		START_OF_MISSION,
		MAIN_MENU,
		MAIN_MENU_CLICK,
		PVP_RETALIATE
	}

	/// <summary>
	/// Backing delegate for OnMailMessageListItemOpened; Open invokes it directly, so it stays null
	/// until a handler subscribes.
	/// </summary>
	private static InGameMail.MailMessageListItemEvent oc;

	/// <summary>
	/// Full, unfiltered message list; CheckForAlertMessage reads it directly so it can see unread
	/// special-type messages that GetMail hides.
	/// </summary>
	private static List<InGameMail.MailMessage> mailMessages = new List<InGameMail.MailMessage>();

	public static event InGameMail.MailMessageListItemEvent OnMailMessageListItemOpened
	{
		// Synchronized on a static accessor locks on the type, so concurrent subscribe and
		// unsubscribe calls are serialized.
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			InGameMail.oc += value;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			InGameMail.oc -= value;
		}
	}

	public static List<InGameMail.MailMessage> GetMail()
	{
		List<InGameMail.MailMessage> visible = new List<InGameMail.MailMessage>();
		foreach (InGameMail.MailMessage message in InGameMail.mailMessages)
		{
			// A special-type message stays hidden until read is nonzero: an unread END_OF_MISSION
			// message is skipped, but once ReadMessage or ClaimMessage raises read to 1 it
			// appears.
			if (message.messageType == InGameMail.InGameMailMessageType.NORMAL || message.messageType == InGameMail.InGameMailMessageType.PVP_RETALIATE || message.read != 0)
			{
				visible.Add(message);
			}
		}
		return visible;
	}

	/// <summary>
	/// Searches only the filtered mailbox view, so an unread special-type message returns null even
	/// though its ID is in the full list.
	/// </summary>
	public static InGameMail.MailMessage GetMessageByID(int msgID)
	{
		List<InGameMail.MailMessage> mail = InGameMail.GetMail();
		foreach (InGameMail.MailMessage message in mail)
		{
			if (message.messageID == msgID)
			{
				return message;
			}
		}
		return null;
	}

	public static bool UnclaimedMailAvailable()
	{
		List<InGameMail.MailMessage> mail = InGameMail.GetMail();
		foreach (InGameMail.MailMessage message in mail)
		{
			// Same visibility test as GetMail plus the claimed flag, so any visible unclaimed
			// message makes this true.
			if ((message.messageType == InGameMail.InGameMailMessageType.NORMAL || message.messageType == InGameMail.InGameMailMessageType.PVP_RETALIATE || message.read != 0) && !message.claimed)
			{
				return true;
			}
		}
		return false;
	}

	private static int MailCompareFunc(InGameMail.MailMessage first, InGameMail.MailMessage second)
	{
		// Orders unclaimed before claimed, then unread (read == 0) before read, then newest first:
		// if first was sent 60 seconds after second, the result is -60, so first sorts ahead.
		if (first.claimed != second.claimed)
		{
			return (!first.claimed) ? -1 : 1;
		}
		if ((first.read == 0) != (second.read == 0))
		{
			return (first.read == 0) ? -1 : 1;
		}
		return (int)(second.sentdate - first.sentdate).TotalSeconds;
	}

	public static void LoadMessages(JSONObject messageDict)
	{
		// Clearing first means each load replaces the mailbox; a payload that is neither an object
		// nor an array leaves it empty.
		InGameMail.mailMessages.Clear();
		if (messageDict.type == JSONObject.Type.OBJECT || messageDict.type == JSONObject.Type.ARRAY)
		{
			for (int i = 0; i < messageDict.list.Count; i++)
			{
				InGameMail.MailMessage mailMessage = new InGameMail.MailMessage(messageDict.list[i]);
				if (mailMessage != null)
				{
					InGameMail.mailMessages.Add(mailMessage);
				}
			}
		}
		InGameMail.mailMessages.Sort(InGameMail.MailCompareFunc);
	}

	public static bool CheckForAlertMessage(InGameMail.InGameMailMessageType type, string key = null)
	{
		foreach (InGameMail.MailMessage message in InGameMail.mailMessages)
		{
			// Only unread non-NORMAL messages can raise an alert, and the first match in sorted
			// order wins; a null key matches any typeData.
			if (message.messageType != InGameMail.InGameMailMessageType.NORMAL && message.read == 0)
			{
				if (type == message.messageType)
				{
					if (key == null || key == message.typeData)
					{
						if (message.messageType == InGameMail.InGameMailMessageType.PVP_RETALIATE)
						{
							// Retaliation messages are claimed at once, and their ID is stored as
							// a scene variable before the popup is pushed, so the popup can find
							// the message.
							message.ClaimMessage();
							UIStateManager.Instance.PushSceneVar(UIStateManager.Instance.CurrentSceneName, "MailDisplayMessageID", message.messageID.ToString());
							UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, "RetaliatePopup");
							return true;
						}
						if (message.attachments.Count > 0)
						{
							// Messages with attachments are only marked read, which also makes
							// them visible in GetMail, and are handed to the opened-event
							// subscribers instead of being claimed.
							message.ReadMessage();
							message.Open();
							return true;
						}
						// Plain alerts are claimed and their text is shown in a message box.
						message.ClaimMessage();
						MenuUIManager.Instance.ShowMsgBox(InGameMail.GetMailMessageTextString(message), null, false);
						return true;
					}
				}
			}
		}
		return false;
	}

	public static string GetMailMessageTextString(InGameMail.MailMessage msg)
	{
		// Localized text is a key followed by %%-separated arguments: "win%%5%%Gold" becomes key
		// "win" with args ["5", "Gold"]. Without a separator the whole text is the key, and the
		// key is also given as the fallback text.
		if (msg.localized)
		{
			string[] parts = msg.message.Split(new string[]
			{
				"%%"
			}, StringSplitOptions.None);
			if (parts.Length > 1)
			{
				string[] args = new string[parts.Length - 1];
				for (int i = 1; i < parts.Length; i++)
				{
					args[i - 1] = parts[i];
				}
				return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(parts[0], parts[0], args);
			}
			return LocalizationManager.Instance.GetLocalizedString(msg.message, msg.message);
		}
		else
		{
			return msg.message;
		}
	}

	/// <summary>
	/// Same key-and-%%-arguments scheme as GetMailMessageTextString, applied to the subject.
	/// </summary>
	public static string GetMailSubjectTextString(InGameMail.MailMessage msg)
	{
		if (msg.localized)
		{
			string[] parts = msg.subject.Split(new string[]
			{
				"%%"
			}, StringSplitOptions.None);
			if (parts.Length > 1)
			{
				string[] args = new string[parts.Length - 1];
				for (int i = 1; i < parts.Length; i++)
				{
					args[i - 1] = parts[i];
				}
				return LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs(parts[0], parts[0], args);
			}
			return LocalizationManager.Instance.GetLocalizedString(msg.subject, msg.subject);
		}
		else
		{
			return msg.subject;
		}
	}

	/// <summary>
	/// One mail entry, filled from a JSON object whose keys are matched case-insensitively;
	/// unrecognised keys are ignored and missing ones keep their defaults.
	/// </summary>
	public class MailMessage
	{
		public int messageID;

		public string subject;

		public string message;

		public bool claimed;

		/// <summary>
		/// A counter rather than a flag: zero means unread, and ClaimMessage and ReadMessage each
		/// raise it by one, stopping at 32767 (short.MaxValue).
		/// </summary>
		public short read;

		public InGameMail.InGameMailMessageType messageType;

		/// <summary>
		/// Decoded extra data that is compared against the key passed to CheckForAlertMessage; null
		/// when absent or undecodable.
		/// </summary>
		public string typeData;

		/// <summary>
		/// Each pair comes from a JSON array of at least two elements in "items", stored as (first
		/// element, second element).
		/// </summary>
		public List<KeyValuePair<int, int>> attachments = new List<KeyValuePair<int, int>>();

		public DateTime claimeddate;

		public DateTime sentdate;

		public bool localized;

		public MailMessage(JSONObject msgDict)
		{
			if (msgDict.type == JSONObject.Type.OBJECT)
			{
				for (int i = 0; i < msgDict.list.Count; i++)
				{
					string key = msgDict.keys[i].ToLower();
					JSONObject value = msgDict.list[i];
					if (key == "messageid")
					{
						this.messageID = JsonUtils.ConvertToInteger(value, 0);
					}
					else if (key == "claimed")
					{
						this.claimed = JsonUtils.ConvertToBool(value, false);
					}
					else if (key == "sentdate" && value.type == JSONObject.Type.STRING)
					{
						// A timestamp without an offset is read as UTC and then normalised to UTC,
						// so sorting by sentdate compares like with like.
						this.sentdate = DateTime.Parse(value.str, null, DateTimeStyles.AssumeUniversal).ToUniversalTime();
					}
					else if (key == "claimeddate" && value.type == JSONObject.Type.STRING)
					{
						this.claimeddate = DateTime.Parse(value.str, null, DateTimeStyles.AssumeUniversal).ToUniversalTime();
					}
					else if (key == "subject")
					{
						try
						{
							// Subject, message and typedata arrive as Base64-encoded UTF-8; a
							// failed decode is logged and replaced with placeholder text so the
							// message still loads.
							this.subject = Encoding.UTF8.GetString(Convert.FromBase64String(JsonUtils.ConvertToString(value, null)));
						}
						catch (Exception message)
						{
							Debug.LogError("Exception decoding mail subject: " + message);
							this.subject = "Decoding Error";
						}
					}
					else if (key == "message")
					{
						try
						{
							this.message = Encoding.UTF8.GetString(Convert.FromBase64String(JsonUtils.ConvertToString(value, null)));
						}
						catch (Exception message2)
						{
							Debug.LogError("Exception decoding mail message: " + message2);
							this.message = "An error occured decoding this message.";
						}
					}
					else if (key == "read")
					{
						this.read = (short)JsonUtils.ConvertToInteger(value, 0);
					}
					else if (key == "messagetype")
					{
						// The integer is cast without a range check, so a value outside the enum
						// yields an unnamed InGameMailMessageType value.
						this.messageType = (InGameMail.InGameMailMessageType)JsonUtils.ConvertToInteger(value, 0);
					}
					else if (key == "localized")
					{
						this.localized = JsonUtils.ConvertToBool(value, false);
					}
					else if (key == "typedata")
					{
						try
						{
							this.typeData = JsonUtils.ConvertToString(value, null);
							if (this.typeData != null)
							{
								this.typeData = Encoding.UTF8.GetString(Convert.FromBase64String(this.typeData));
							}
						}
						catch (Exception message3)
						{
							Debug.LogError("Exception decoding mail typeData: " + message3);
							this.typeData = null;
						}
					}
					else if (key == "items" && value.type == JSONObject.Type.ARRAY)
					{
						for (int j = 0; j < value.list.Count; j++)
						{
							// Entries that are not arrays or have fewer than two elements are
							// skipped, and any extra elements are ignored.
							if (value.list[j].type == JSONObject.Type.ARRAY && value.list[j].list.Count >= 2)
							{
								KeyValuePair<int, int> attachment = new KeyValuePair<int, int>(JsonUtils.ConvertToInteger(value.list[j].list[0], 0), JsonUtils.ConvertToInteger(value.list[j].list[1], 0));
								this.attachments.Add(attachment);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the first call has an effect: it sets claimed, counts as a read and sends the claim
		/// request; later calls do nothing.
		/// </summary>
		public void ClaimMessage()
		{
			if (!this.claimed)
			{
				this.claimed = true;
				if (this.read < 32767)
				{
					this.read += 1;
				}
				ClientRequests.Instance.ClaimMail(new ClientRequests.WwwRequestArrivedOrTimedOut(InGameMail.MailMessage.ReceiveClaimMailResults), this.messageID);
			}
		}

		/// <summary>
		/// Each call below the cap raises read and sends a mark-read request, so repeated calls
		/// send repeated requests.
		/// </summary>
		public void ReadMessage()
		{
			if (this.read < 32767)
			{
				this.read += 1;
				ClientRequests.Instance.MarkMailRead(new ClientRequests.WwwRequestArrivedOrTimedOut(InGameMail.MailMessage.ReceiveClaimMailResults), this.messageID);
			}
		}

		/// <summary>
		/// Shared response handler for claim and mark-read requests: on success the reply body is
		/// parsed and applied through AccountManager.FromJSON; on error nothing is applied.
		/// </summary>
		public static void ReceiveClaimMailResults(WWW request, float timer)
		{
			if (!ClientRequests.DidRequestError(request, timer, "ReceiveClaimMailResults"))
			{
				AccountManager.Instance.FromJSON(new JSONObject(request.text, false));
			}
		}

		public void Open()
		{
			if (InGameMail.oc != null)
			{
				InGameMail.oc(this);
			}
		}
	}

	public delegate void MailMessageListItemEvent(InGameMail.MailMessage msg);
}
