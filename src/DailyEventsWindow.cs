/*
 * Hosts the daily event list and the description panel for the chosen event. Each UpdateDisplay
 * reads the scene's UI state for a visit cookie, an event type filter and a header key. It then
 * refreshes the date, header, list and panel. Picking a row stores that event and forces a refresh
 * of the window.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class DailyEventsWindow : BaseWindow
{
	public Text currentDayText;
	public DailyEventList eventList;
	public EventDescriptionPanelUI descPanelUI;
	public Text headerTitleText;

	protected EventManager.DisplayEvent selectedEvt;
	protected List<EventManager.EventMode> filterTypes;
	protected string headerTitleStringKey = "auto_key_events";

	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{
		if (!StaticDataManager.IsDataLoaded("EventDb"))
		{
			EventManager.LoadEventData();
		}

		// Removing the handler before adding it keeps a single subscription even if Init runs more
		// than once.
		eventList.OnSelected -= HandleEventSelected;
		eventList.OnSelected += HandleEventSelected;
		eventList.Init();
		base.Init(f, w, editorMode);
	}

	protected override void OnDestroy()
	{
		eventList.OnSelected -= HandleEventSelected;
		base.OnDestroy();
	}

	protected void FetchData(string sceneKey)
	{
		Dictionary<string, string> stateDict = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		string filterTypesString = string.Empty;
		string visitCookieString;
		if (!stateDict.TryGetValue("EventCookieKey", out visitCookieString))
		{
			visitCookieString = "DailyEventsVisit";
		}

		// Without this key, filterTypes keeps its earlier value; that value starts null, which
		// lets every event through.
		if (stateDict.TryGetValue("EventFilterTypes", out filterTypesString))
		{
			filterTypes = new List<EventManager.EventMode>();
			string[] keys = filterTypesString.Split(',');
			foreach (string key in keys)
			{
				// Each comma-separated name becomes an EventMode, with RELAY passed as the
				// default, so a string with two names yields two filter entries.
				EventManager.EventMode mode = StatBase.ConvertStringToEnumType<EventManager.EventMode>(key, EventManager.EventMode.RELAY);
				filterTypes.Add(mode);
			}
		}

		string headerKey;
		if (stateDict.TryGetValue("EventHeaderTitleKey", out headerKey))
		{
			headerTitleStringKey = headerKey;
		}
		// Records the visit under the chosen cookie every time the display updates.
		AccountManager.Instance.VisitedCookie(visitCookieString);
	}

	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);
		currentDayText.text = DateTime.Now.ToShortDateString();
		// The key itself doubles as the fallback text when no translation exists.
		headerTitleText.text = LocalizationManager.Instance.GetLocalizedString(headerTitleStringKey, headerTitleStringKey);
		eventList.UpdateList(selectedEvt, filterTypes);

		if (descPanelUI != null)
		{
			descPanelUI.Init(selectedEvt);
		}

		base.UpdateDisplay(sceneKey);
	}

	public void HandleEventSelected(ListItemBase selectedItem)
	{
		DailyEventListItem evtItem = selectedItem as DailyEventListItem;
		if (evtItem != null)
		{
			selectedEvt = evtItem.displayedEvent;
			ForceRefresh();
		}
	}

	public void NextDayClick()
	{
	}

	public void PreviousDayClick()
	{
	}
}
