/*
 * Schedules local Android notifications from a fixed set of reminder services.
 * InitializePushServices builds the service list and, once the account has finished the
 * push-permission prompt, runs UpdateAllPushServices. That method cancels everything scheduled
 * before, clears the stored IDs, asks each service to schedule its reminders again, then saves the
 * account cookie. Each notification ID is kept as a string in scheduledNotifications so the next
 * update can cancel it.
 */
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalPushServer
{
	public abstract class PushServiceBase
	{
		protected PushServiceBase()
		{
		}

		/// <summary>
		/// Returns how many notifications it scheduled; the running total from earlier services is
		/// passed in.
		/// </summary>
		public abstract int GeneratePushMessage(int prevBadgeCount);

		protected void scheduleNotification(int secondsFromNow, string text, int badgeCount)
		{
			int notificationId = EtceteraAndroid.scheduleNotification(new AndroidNotificationConfiguration(secondsFromNow, "Jetpack Fighter", text, null));
			LocalPushServer.scheduledNotifications.Add(notificationId.ToString());
		}
	}

	public class StaminaReminder : LocalPushServer.PushServiceBase
	{
		public StaminaReminder()
		{
		}

		public override int GeneratePushMessage(int prevBadgeCount)
		{
			float missingStamina = AccountManager.Instance.MaxStamina - AccountManager.Instance.Stamina;
			if (missingStamina <= 0f)
			{
				return 0;
			}
			// Delay in seconds is 60 × missing stamina × StaminaRechargeIntervalMinutes: 3 missing
			// at 5 minutes gives 900 seconds.
			int delaySeconds = (int)(60f * missingStamina * AccountManager.Instance.StaminaRechargeIntervalMinutes);
			Debug.Log(string.Format("Scheduling stamina reminder in {0} seconds", delaySeconds));
			base.scheduleNotification(delaySeconds, LocalizationManager.Instance.GetLocalizedString("stamina_full", string.Empty), 1);
			return 1;
		}
	}

	public class EventReminder : LocalPushServer.PushServiceBase
	{
		public EventReminder()
		{
		}

		public override int GeneratePushMessage(int prevBadgeCount)
		{
			int reminderCount = 0;
			if (EventManager.displayEventList != null)
			{
				foreach (EventManager.DisplayEvent evt in EventManager.displayEventList)
				{
					TimeSpan timeSpan = evt.TimeTillActive();
					// Only events that have not started yet get a reminder, timed for when they
					// become active; fractional seconds are truncated.
					if (timeSpan.TotalSeconds > 0.0)
					{
						Debug.Log(string.Format("Scheduling event reminder for {0} in {1} seconds", LocalizationManager.Instance.GetLocalizedString(evt.eventNameKey, string.Empty), timeSpan.TotalSeconds));
						reminderCount++;
						string mes = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("event_is_happening", "{0} event has started!", new object[]
						{
							LocalizationManager.Instance.GetLocalizedString(evt.eventNameKey, string.Empty)
						});
						base.scheduleNotification((int)timeSpan.TotalSeconds, mes, 1);
					}
				}
			}
			return reminderCount;
		}
	}

	/// <summary>
	/// Null until InitializePushServices runs, which must happen before UpdateAllPushServices
	/// iterates it.
	/// </summary>
	private static List<LocalPushServer.PushServiceBase> pushServices;

	public static List<string> scheduledNotifications = new List<string>();

	public static void UpdateAllPushServices()
	{
		if (AccountManager.Instance != null && AccountManager.Instance.PushNotificationAskingState_Done)
		{
			Debug.Log("UpdateAllPushServices");
			int cancelledCount = 0;
			// Cancels all notifications at the platform level and also each remembered ID, then
			// forgets the IDs so the services reschedule from scratch.
			EtceteraAndroid.cancelAllNotifications();
			foreach (string idText in LocalPushServer.scheduledNotifications)
			{
				int id;
				if (int.TryParse(idText, out id))
				{
					EtceteraAndroid.cancelNotification(id);
					cancelledCount++;
				}
			}
			Debug.Log("UpdateAllPushServices Android found " + cancelledCount + " previously scheduled to cancel.");
			LocalPushServer.scheduledNotifications.Clear();
			int badgeCount = 0;
			foreach (LocalPushServer.PushServiceBase service in LocalPushServer.pushServices)
			{
				// Services run in list order, stamina before event reminders, and each receives
				// the count so far.
				badgeCount += service.GeneratePushMessage(badgeCount);
			}
			if (AccountManager.Instance != null)
			{
				AccountManager.Instance.SaveCookie();
			}
		}
	}

	public static void InitializePushServices()
	{
		if (LocalizationManager.Instance == null)
		{
			LocalizationManager.Create();
		}
		LocalPushServer.pushServices = new List<LocalPushServer.PushServiceBase>();
		LocalPushServer.pushServices.Add(new LocalPushServer.StaminaReminder());
		LocalPushServer.pushServices.Add(new LocalPushServer.EventReminder());
		if (AccountManager.Instance != null && AccountManager.Instance.PushNotificationAskingState_Done)
		{
			EtceteraAndroid.checkForNotifications();
			LocalPushServer.UpdateAllPushServices();
		}
	}
}
