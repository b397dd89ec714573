/*
 * Builds the sorted, filtered list of events that a daily events screen shows, and picks the row
 * to highlight. UpdateList fetches display-ready events from EventManager, sorts them with
 * CompareEvents and keeps those whose type passes the filter in eventList. It then has the base
 * list build the rows. InitListEntry hands each row its event plus whether it matches the
 * remembered selection. When no selection is passed in, the first row is told it is selected.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class DailyEventList : ListBase 
{
	private EventManager.DisplayEvent selectedEvent;
	
	private List<EventManager.DisplayEvent> eventList = new List<EventManager.DisplayEvent>();

	public override int ListEntryCount
	{
		get { return eventList.Count; }
	}

	/// <summary>
	/// Orders events that are in their time window ahead of those that are not. Active events are
	/// ordered by time until ending, and upcoming ones by time until start, both compared in whole
	/// seconds. Equal seconds fall back to comparing localized names. Example: two active events
	/// ending in 90.4 s and 90.9 s both floor to 90, so their names decide the order.
	/// </summary>
	public static int CompareEvents(EventManager.DisplayEvent a, EventManager.DisplayEvent b)
	{
		int sortValue = 0;

		if (a.IsInTimeWindow() && !b.IsInTimeWindow())
		{
			sortValue = -1;
		}
		else if (!a.IsInTimeWindow() && b.IsInTimeWindow())
		{
			sortValue = 1;
		}
		else
		{
			sortValue = 0;
		}

		if (sortValue == 0)
		{
			if (a.IsInTimeWindow() && b.IsInTimeWindow())
			{
				if (Mathf.FloorToInt((float)(a.TimeTillEnding().TotalSeconds)) == Mathf.FloorToInt((float)(b.TimeTillEnding().TotalSeconds)))
				{
					sortValue = 0;
				}
				else
				{
					sortValue = TimeSpan.Compare(a.TimeTillEnding(), b.TimeTillEnding());
				}
			}
			else if (!a.IsInTimeWindow() && !b.IsInTimeWindow())
			{
				if (Mathf.FloorToInt((float)(a.TimeTillActive().TotalSeconds)) == Mathf.FloorToInt((float)(b.TimeTillActive().TotalSeconds)))
				{
					sortValue = 0;
				}
				else
				{
					sortValue = TimeSpan.Compare(a.TimeTillActive(), b.TimeTillActive());
				}
			}

			if (sortValue == 0)
			{
				string aName = LocalizationManager.Instance.GetLocalizedString(a.eventNameKey, a.name);
				string bName = LocalizationManager.Instance.GetLocalizedString(b.eventNameKey, b.name);
				sortValue = String.Compare(aName, bName);
			}
		}
		return sortValue;
	}

	public void UpdateList(EventManager.DisplayEvent selectedEvt, List<EventManager.EventMode> filterTypes)
	{
		selectedEvent = selectedEvt;
		bool displayed = false;
		int lookAheadDays = EventManager.NUM_DAYS_TO_DISPLAY_EVENT_EARLY;
		List<EventManager.DisplayEvent> allCategoryList = null;
		// A fresh list on each call, so entries from an earlier call never linger.
		eventList = new List<EventManager.DisplayEvent>();

		// Look-aheads of 6 and then 7 days are tried in turn. The loop stops after the first one that
		// contributes a matching entry. A null filter accepts every event.
		while (!displayed && lookAheadDays < 8)
		{
			allCategoryList = EventManager.GetDisplayReadyEvents(lookAheadDays);
			// Sorting before filtering means eventList inherits the sorted order.
			allCategoryList.Sort(CompareEvents);
			foreach (EventManager.DisplayEvent evt in allCategoryList)
			{
				if (filterTypes == null || filterTypes.Contains(evt.eventType))
				{
					eventList.Add(evt);
					displayed = true;
				}
			}
			lookAheadDays += 1;
		}

		base.UpdateList();

		// This runs only when the caller passed no selection, and the check uses the unfiltered
		// list. The first row under listGrid is then told it is selected, so the screen opens with
		// an event chosen.
		if (selectedEvt == null && allCategoryList != null && allCategoryList.Count > 0)
		{
			if (listGrid.transform.childCount > 0)
			{
				GameObject listObj = listGrid.transform.GetChild(0).gameObject;
				DailyEventListItem listItem = listObj.GetComponent<DailyEventListItem>();

				if (listItem != null)
				{
					listItem.Selected();
				}
			}
		}
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		((DailyEventListItem)listEntry).Init(eventList[index], eventList[index] == selectedEvent);
	}
}
