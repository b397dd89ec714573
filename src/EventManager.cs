/*
 * Defines timed game events in two forms. EventAuthoring is an editor component that converts an
 * event, and the buff groups under its child BufManager objects, to and from JSON. EventManager
 * loads the event database JSON into DisplayEvent objects. Each DisplayEvent rolls repeatable time
 * windows forward and applies design constant overrides through AccountManager while it is
 * started. Two shared slots hold the running events: activeGlobalEvent for loot-bonus events and
 * activeMissionEvent for the level being played. SpawnEventBufs first refreshes the global
 * activation and then adds buff groups from both slots onto a BufManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Unity does not serialize DateTime or Dictionary, so these values are kept in the hidden string
/// and list serializer fields, and OnAfterDeserialize reads them back into the live members.
/// </summary>
public class EventAuthoring : MonoBehaviour, ISerializationCallbackReceiver {
	// default event settings
    [SerializeField][HideInInspector] public string eventNameKey = string.Empty;
	[SerializeField][HideInInspector] public string eventDescriptionKey = string.Empty;
	
	/// <summary>
	/// Default start is five hours after the component is created; it is replaced whenever a
	/// serializer string is present.
	/// </summary>
	public DateTime startDateTimeGMT 			= DateTime.Now + new TimeSpan(5, 0, 0);
	[HideInInspector][SerializeField] string startDateTimeGmtSerializer 					= null;

	public DateTime endDateTimeGMT 				= DateTime.Now + new TimeSpan(29, 0, 0);
	[SerializeField][HideInInspector] string endDateTimeGmtSerializer 						= null;

	public EventManager.EventMode eventType			= EventManager.EventMode.CAMPAIGN_MAP;
	public bool repeatable 						    = false;
	public int frequencyInDays 						= 7;

	[HideInInspector] public string levelKey;
	/// <summary>
	/// Flat list of alternating keys and values, e.g. ["a","1","b","2"] becomes {a:"1", b:"2"}.
	/// </summary>
	[HideInInspector][SerializeField] List<string> designConstantOverridesSerializer 		= null;

	// these settings are not supported in authoring yet...
	[HideInInspector] public Dictionary<string, string> designConstantOverrides 			= new Dictionary<string, string>();
	[HideInInspector] public Transform[] bufLocationObjects 								= new Transform[EventManager.NUM_LOCATIONS];
	[HideInInspector] public string iconName;

	/// <summary>
	/// Empty, so the serializer fields are never written from the live values here.
	/// </summary>
	public void OnBeforeSerialize() {
	}
	
	// populates the object's members from the SerializeField members
	public void OnAfterDeserialize() {
		// Steps by two and reads i + 1, so the list is expected to have an even count.
		if (designConstantOverridesSerializer != null) {
			designConstantOverrides.Clear();
			for (int i = 0; i < designConstantOverridesSerializer.Count; i += 2) {
				string designConstant		= designConstantOverridesSerializer[i];
				string designConstantValue	= designConstantOverridesSerializer[i + 1];				
				designConstantOverrides[designConstant] = designConstantValue;
			}
		}
		if (startDateTimeGmtSerializer != null) {
			// A string without an offset is read as UTC, and the result is normalized to UTC.
			startDateTimeGMT = DateTime.Parse(startDateTimeGmtSerializer, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
		}
		if (endDateTimeGmtSerializer != null) {
			endDateTimeGMT = DateTime.Parse(endDateTimeGmtSerializer, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
		}
	}

	/// <summary>
	/// Produces the layout that FromJson and DisplayEvent read back; the dates use
	/// DateTime.ToString(), so they follow the current culture's format.
	/// </summary>
	public JSONObject ToJson()
	{
		JSONObject eventJson = new JSONObject(JSONObject.Type.OBJECT);
		eventJson.AddField("eventNameKey", eventNameKey);
		eventJson.AddField("eventDescriptionKey", eventDescriptionKey);
		eventJson.AddField("startDateTimeGMT", startDateTimeGMT.ToString());
		eventJson.AddField("endDateTimeGMT", endDateTimeGMT.ToString());
		eventJson.AddField("eventType", eventType.ToString());
		eventJson.AddField("repeatable", repeatable);
		eventJson.AddField("frequencyInDays", frequencyInDays);

		
		// Loot-bonus events are global, so no level key is written for them.
		if (eventType != EventManager.EventMode.LOOT_BONUS_ONLY)
		{
			eventJson.AddField("levelKey", levelKey);
		}

		JSONObject designConstantsJson = new JSONObject(JSONObject.Type.OBJECT);
		eventJson.AddField("designConstantOverrides", designConstantsJson);
		foreach (KeyValuePair<string, string> designConstant in designConstantOverrides)
		{
			designConstantsJson.AddField(designConstant.Key, designConstant.Value);
		}

		JSONObject bufLocationsJson = new JSONObject(JSONObject.Type.OBJECT);
		eventJson.AddField("eventBufs", bufLocationsJson);
		// Each BufManager under this object becomes one location keyed by its GameObject name; a
		// location with no BufGroups is left out.
		BufManager[] bufManagers = transform.GetComponentsInChildren<BufManager>();
		foreach (BufManager bufManager in bufManagers)
		{
			BufGroup[] bufGroups = bufManager.GetComponentsInChildren<BufGroup>();
			if (bufGroups.Length > 0)
			{
				JSONObject locationJson = new JSONObject(JSONObject.Type.OBJECT);
				bufLocationsJson.AddField(bufManager.name, locationJson);
				foreach (BufGroup bufGroup in bufGroups)
				{
					// GetComponentsInChildren also finds groups under another BufManager nested
					// inside this one, so only groups whose parent manager is this one are listed
					// under this location.
					BufManager parentManager = SceneUtils.GetComponentInParent<BufManager>(bufGroup);
					if (parentManager == bufManager)
					{
						JSONObject groupJson = bufGroup.ToJSON(null);
						locationJson.AddField(bufGroup.name, groupJson);
					}
				}
			}
		}
		
		eventJson.AddField("iconName", iconName);

		return eventJson;
	}

	/// <summary>
	/// Creates a new root GameObject; the caller owns it and must parent or destroy it.
	/// </summary>
	public static GameObject CreateFromJson(JSONObject json, string name)
	{
		GameObject eventObject = new GameObject(name);
		EventAuthoring eventAuthoring = eventObject.AddComponent<EventAuthoring>();
		eventAuthoring.FromJson(json);
		return eventObject;
	}

	public void FromJson(JSONObject json)
	{
		// Keys and values are walked in parallel and unknown keys are ignored; design overrides
		// are merged into the existing dictionary without clearing it.
		for(int i=0;i<json.list.Count;++i){
			string key = json.keys[i];
			JSONObject jsonObject = json.list[i];
			
			if(key == "eventNameKey") {
				eventNameKey = JsonUtils.ConvertToString(jsonObject, null);
			}
			else if(key == "eventDescriptionKey") {
				eventDescriptionKey = JsonUtils.ConvertToString(jsonObject, null);
			}
			else if(key == "startDateTimeGMT") {
				startDateTimeGMT = DateTime.Parse(jsonObject.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
			}
			else if(key == "endDateTimeGMT") {
				endDateTimeGMT = DateTime.Parse(jsonObject.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
			}
			else if(key == "eventType") {
				eventType = StatBase.ConvertStringToEnumType<EventManager.EventMode>(jsonObject.str, EventManager.EventMode.CAMPAIGN_MAP);
			}
			else if(key == "repeatable") {
				repeatable = JsonUtils.ConvertToBool(jsonObject, false);
			}
			else if(key == "frequencyInDays") {
				// Falls back to 7 when the value cannot be converted.
				frequencyInDays = JsonUtils.ConvertToInteger(jsonObject, 7);
			}
			else if(key == "levelKey") {
				levelKey = JsonUtils.ConvertToString(jsonObject, null);
			}
			else if(key == "designConstantOverrides" && jsonObject.type == JSONObject.Type.OBJECT) {
				for(int k=0;k<jsonObject.list.Count;++k){
					string dKey = jsonObject.keys[k];
					JSONObject dJsonObject = jsonObject.list[k];								
					designConstantOverrides[dKey] = JsonUtils.ConvertToString(dJsonObject, null);
				}
			} 
			else if (key == "eventBufs") {
				for (int k = 0; k < jsonObject.list.Count; ++k) {
					string bufLocation = jsonObject.keys[k];
					JSONObject bufJson = jsonObject.list[k];
					
					if (bufJson.type == JSONObject.Type.OBJECT) {
						// create the gameObject.
		                GameObject bufLocationObject = new GameObject(bufLocation);
		                bufLocationObject.AddComponent<BufManager>();
		                // burReferences become children of this object (note that these children become the authoring children that are actually adjusted by the user)
		               	bufLocationObject.transform.parent = transform;
						
						for (int j = 0; j < bufJson.list.Count; ++j) {
							JSONObject groupJson = bufJson.list[j];
							if (groupJson.type == JSONObject.Type.OBJECT) {
				                BufGroup.FromJSON(groupJson, bufLocationObject, false);
							}
						}
					}
				}
			}
			else if(key == "iconName") {
				iconName = JsonUtils.ConvertToString(jsonObject, null);
			}
		}
	}
}

public static class EventManager {
	/// <summary>
	/// LOOT_BONUS_ONLY events are global and are handled by ActivateIfNeeded; the other modes are
	/// matched to levels by ActivateMissionEvents. NONE has no label in GetEventModeString.
	/// </summary>
	public enum EventMode {
		LOOT_BONUS_ONLY,
		LEVEL_BONUS_ONLY,
		CAMPAIGN_MAP,
		ENDLESS,
		RELAY,
		NONE,
	}
	
	/// <summary>
	/// Location names from JSON map to these values through StringToBufLocation; UNKNOWN marks an
	/// unrecognized name, and entries with it are dropped.
	/// </summary>
	public enum BufLocations {
		PLAYER,
		PLAYER_JET,
		PLAYER_SUPER_JET,
		BOTS,
		BOT_WEAPONS,
		UNKNOWN,
	}
	
	/// <summary>
	/// Runtime form of one event entry, whose name is its top-level key in the event database. The
	/// started flag records whether its overrides are currently applied.
	/// </summary>
	public class DisplayEvent {
        public string eventNameKey = string.Empty;
	    public string eventDescriptionKey = string.Empty;
		
		public DateTime startDateTimeGMT;
		public DateTime endDateTimeGMT;
		public JSONObject source;
		
		public string name;
		public EventManager.EventMode eventType		= EventManager.EventMode.CAMPAIGN_MAP;
		public bool repeatable 						= false;
		/// <summary>
		/// A missing key leaves this at 0, which disables window repeats; a key that is present but
		/// cannot be converted gives 7.
		/// </summary>
		public int frequencyInDays 					= 0;

		public string levelKey;
		public List<string> levelKeys;
		public Dictionary<string, string> designConstantOverrides 			= new Dictionary<string, string>();
		/// <summary>
		/// Holds raw buff JSON per location; BufGroups are created from it only when SpawnEventBufs
		/// runs.
		/// </summary>
		public Dictionary<EventManager.BufLocations, JSONObject> locationBufs = new Dictionary<EventManager.BufLocations, JSONObject>();
		public string iconName;

		protected bool started		= false;
		
		public DisplayEvent(string _name, JSONObject json) {
			source = json;
			name = _name;
						
			// Parses the same keys as EventAuthoring.FromJson, except that buff locations are kept
			// as JSON keyed by enum instead of being built as GameObjects.
			for(int i=0;i<json.list.Count;++i){
				string key = json.keys[i];
				JSONObject jsonObject = json.list[i];

				if(key == "eventNameKey") {
					eventNameKey = JsonUtils.ConvertToString(jsonObject, null);
				}
				else if(key == "eventDescriptionKey") {
					eventDescriptionKey = JsonUtils.ConvertToString(jsonObject, null);
				}
				else if(key == "startDateTimeGMT") {
					startDateTimeGMT = DateTime.Parse(jsonObject.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
				}
				else if(key == "endDateTimeGMT") {
					endDateTimeGMT = DateTime.Parse(jsonObject.str, null, System.Globalization.DateTimeStyles.AssumeUniversal).ToUniversalTime();
				}
				else if(key == "eventType") {
					eventType = StatBase.ConvertStringToEnumType<EventManager.EventMode>(jsonObject.str, EventManager.EventMode.CAMPAIGN_MAP);
				}
				else if(key == "repeatable") {
					repeatable = JsonUtils.ConvertToBool(jsonObject, false);
				}
				else if(key == "frequencyInDays") {
					frequencyInDays = JsonUtils.ConvertToInteger(jsonObject, 7);
				}
				else if(key == "levelKey") {
					levelKey = JsonUtils.ConvertToString(jsonObject, null);
				}
				else if(key == "designConstantOverrides" && jsonObject.type == JSONObject.Type.OBJECT) {
					for(int k=0;k<jsonObject.list.Count;++k){
						string dKey = jsonObject.keys[k];
						JSONObject dJsonObject = jsonObject.list[k];								
						designConstantOverrides[dKey] = JsonUtils.ConvertToString(dJsonObject, null);
					}
				} 
				else if (key == "eventBufs") {
					for (int k = 0; k < jsonObject.list.Count; ++k) {
						// E.g. "player jet" becomes "PLAYER_JET" and maps to PLAYER_JET.
						EventManager.BufLocations enumValue = EventManager.StringToBufLocation(jsonObject.keys[k]);
						JSONObject eventBufObject = jsonObject.list[k];
						if (eventBufObject.type == JSONObject.Type.OBJECT && enumValue != EventManager.BufLocations.UNKNOWN) {
							locationBufs[enumValue] = eventBufObject;
						}
					}
				}
				else if(key == "iconName") {
					iconName = JsonUtils.ConvertToString(jsonObject, null);
				}
			}
			
			// extract the level keys (assume string is comma delimited separated)
			if (eventType == EventManager.EventMode.LEVEL_BONUS_ONLY && levelKey != null) {
				levelKeys = new List<string>();
				// E.g. "lvl_a,lvl_b" gives two keys, and spaces around commas are kept. Events of
				// other types leave levelKeys null.
				levelKeys.AddRange(levelKey.Split(new[] {','}));
			}
		}
		
		protected void AdvanceRepeatableTimeWindow(DateTime now) {
			// adjust start time and end time by the repeat window size defined in days to the first instance of the
			// window that is still in play... (do the now test first to avoid a little bit of processing when we are on the first window or before it
			if (now > endDateTimeGMT && repeatable && frequencyInDays > 0) {
				TimeSpan delta = now - endDateTimeGMT;
				// E.g. with now 10 days past the end and a frequency of 7, this gives ceil(10/7) =
				// 2, so both ends move 14 days and the window now ends 4 days after now. The shift
				// is stored, so later calls start from the moved window.
				int numRepeats = Mathf.CeilToInt((float) delta.TotalDays / frequencyInDays);
				TimeSpan repeat = new TimeSpan(numRepeats * frequencyInDays, 0, 0, 0);
				startDateTimeGMT 	+= repeat;
				endDateTimeGMT 		+= repeat;
			}
		}

		public bool ShouldDisplay(int lookAheadDays = EventManager.NUM_DAYS_TO_DISPLAY_EVENT_EARLY) {
            //we need to start showing their event icons before the time window starts, so we use lookAheadDays
			DateTime now = DateTime.UtcNow;
			AdvanceRepeatableTimeWindow(now);
			
			// With the default 6 look-ahead days, an event starting in 5 days is shown, and one
			// whose window has ended is not.
			return now <= endDateTimeGMT && now + new TimeSpan(lookAheadDays, 0, 0, 0) >= startDateTimeGMT;
		}
		
		/// <summary>
		/// Outside the window this returns start minus now, which is negative once the window has
		/// ended.
		/// </summary>
		public TimeSpan TimeTillActive() {
			if (IsInTimeWindow()) {
				return new TimeSpan(0L); 
			}
			return startDateTimeGMT - DateTime.UtcNow;
		}
		
		public TimeSpan TimeTillEnding() {
			if (!IsInTimeWindow()) {
				return new TimeSpan(0L); 
			}
			return endDateTimeGMT - DateTime.UtcNow;
		}
		
		/// <summary>
		/// Also rolls a repeatable window forward as a side effect before comparing.
		/// </summary>
		public bool IsInTimeWindow() {
			DateTime now = DateTime.UtcNow;
			AdvanceRepeatableTimeWindow(now);
			return now >= startDateTimeGMT && now <= endDateTimeGMT;
		}
		
		/// <summary>
		/// A started event counts as active only while its time window holds.
		/// </summary>
		public bool IsActive() {
			return started && IsInTimeWindow();
		}
		
        /// <summary>
        /// Returns false when already started, so overrides are not applied twice. Only keys that
        /// AccountManager already has as design constants are overridden; other keys are ignored.
        /// </summary>
        public bool Activate() {
        	if (started) {
        		return false;
        	}
        	
        	started = true; // get active on the global pool type events
        	if (eventType == EventManager.EventMode.LOOT_BONUS_ONLY)	{
        		// A loot-bonus event takes the global slot here, which ActivateIfNeeded and
        		// SpawnEventBufs read.
        		EventManager.activeGlobalEvent = this;
        	}
        	
			// Turn on design constant overrides, which should be flagged in the authoring process
			foreach(KeyValuePair<string, string> pair in designConstantOverrides) {
				if (AccountManager.HasDesignConstant(pair.Key)) {
					AccountManager.OverrideDesignConstant(pair.Key, pair.Value);
				}
			}        	      	
			
			return true;
        }
       
        /// <summary>
        /// Reloading the design constants undoes every override, including those of any other
        /// active event; for that reason DeactivateMissionEvents re-activates the global event
        /// afterwards.
        /// </summary>
        public bool Deactivate() {
			if (!started) {
				return false;
			}
			
			started = false;
        	
        	if (this == EventManager.activeGlobalEvent) {
        		EventManager.activeGlobalEvent = null;
        	}
        	
			// re-load existing design properties if there were any modified by an event
			if (designConstantOverrides.Count > 0) {
        		AccountManager.LoadDesignConstants();
			}

			return true;
        }

		/// <summary>
		/// Only handles loot-bonus events, and only when the global slot is empty or already holds
		/// this event. Returns the Activate or Deactivate result, so false means nothing changed.
		/// </summary>
		public bool ActivateIfNeeded() {
			if (eventType == EventManager.EventMode.LOOT_BONUS_ONLY) {
				if (EventManager.activeGlobalEvent == null || EventManager.activeGlobalEvent == this) {
					if (IsInTimeWindow()) {
						return Activate();
					} else {
						return Deactivate();
					}
				}
			}
			return false;
		}
		
        /// <summary>
        /// Any JSON group whose key matches the name of a BufGroup already under the target is
        /// skipped, so repeated calls do not add it twice.
        /// </summary>
        public void SpawnEventBufs(BufManager thing, EventManager.BufLocations where, bool fetchingStats = false) {
			JSONObject buffListJson = null;
			BufGroup[] bufGroups = thing.GetComponentsInChildren<BufGroup>();
			if (locationBufs.TryGetValue(where, out buffListJson)) {
				for (int i = 0; i < buffListJson.list.Count; ++i) {
					string bufKey = buffListJson.keys[i];
					JSONObject jsonObject = buffListJson.list[i];
					
					bool skipBuf = false;
					foreach (BufGroup group in bufGroups) {
						if (group.name == bufKey) {
							skipBuf = true;
						}
					}

					if (jsonObject.type == JSONObject.Type.OBJECT && !skipBuf) {
		                BufGroup.FromJSON(jsonObject, thing.gameObject, fetchingStats);
					}
				}
			}
		}
	}
	
    /// <summary>
    /// Default look-ahead for ShouldDisplay; NUM_LOCATIONS sizes EventAuthoring's
    /// bufLocationObjects array.
    /// </summary>
    public const int NUM_DAYS_TO_DISPLAY_EVENT_EARLY 	= 6;
    public const int NUM_LOCATIONS 						= 5;

    public static JSONObject eventData;

    /// <summary>
    /// Same load guard as the daily reward data: true while parsing is pending, including while
    /// waiting on OnDataReady.
    /// </summary>
    static bool eventDataLoading = false;
    public static List<EventManager.DisplayEvent> displayEventList;

	/// <summary>
	/// Set by DisplayEvent.Activate for loot-bonus events and cleared by Deactivate;
	/// activeMissionEvent is set by ActivateMissionEvents.
	/// </summary>
	public static EventManager.DisplayEvent activeGlobalEvent;
	public static EventManager.DisplayEvent activeMissionEvent;

    static EventManager() {
    }

    public static EventManager.BufLocations StringToBufLocation(string text) {
    	// Uppercases and turns spaces into underscores so names written in the JSON match the enum
    	// names.
    	string parsedText = text.ToUpper().Replace(' ', '_');
    	return StatBase.ConvertStringToEnumType<EventManager.BufLocations>(parsedText, EventManager.BufLocations.UNKNOWN);
    }

    /// <summary>
    /// NONE, and any other value, gives an empty string; the second argument of each lookup is
    /// fallback text for when the key has no translation.
    /// </summary>
    public static string GetEventModeString(EventManager.EventMode mode) {
    	EventManager.EventMode k = mode;
		switch (k) {
			case EventManager.EventMode.LOOT_BONUS_ONLY: 
				return LocalizationManager.Instance.GetLocalizedString("daily_event_type_loot_bonus", "Loot Bonus");
			case EventManager.EventMode.LEVEL_BONUS_ONLY:
				return LocalizationManager.Instance.GetLocalizedString("daily_event_type_level_bonus", "Level Bonus");
			case EventManager.EventMode.CAMPAIGN_MAP:
				return LocalizationManager.Instance.GetLocalizedString("daily_event_type_campaign", "Campaign");
			case EventManager.EventMode.ENDLESS:
				return LocalizationManager.Instance.GetLocalizedString("daily_event_type_endless", "Endless");
			case EventManager.EventMode.RELAY:
				return LocalizationManager.Instance.GetLocalizedString("daily_event_type_relay", "Relay");
			default: 
				return string.Empty;
		}
	}

	public static List<EventManager.DisplayEvent> GetDisplayReadyEvents(int lookAheadDays = NUM_DAYS_TO_DISPLAY_EVENT_EARLY) {
		List<EventManager.DisplayEvent> readyEvents = new List<EventManager.DisplayEvent>();
		// The event data is loaded on first use. ShouldDisplay also advances repeating windows as
		// a side effect.
		if (displayEventList == null) LoadEventData();
		foreach (EventManager.DisplayEvent displayEvent in displayEventList) {
			if (displayEvent.ShouldDisplay(lookAheadDays)) {
				readyEvents.Add(displayEvent);
			}
		}
		return readyEvents;
	}

	/// <summary>
	/// Returns the first match in list order, or null when the list is not loaded. With activeOnly
	/// the event must also be inside the look-ahead and inside its current window.
	/// </summary>
	public static EventManager.DisplayEvent GetEventForLevelkey(string levelKey, bool activeOnly = false) {
		if (displayEventList != null) {
			foreach (EventManager.DisplayEvent displayEvent in displayEventList) {
				if (displayEvent != null && displayEvent.levelKey == levelKey) {
					if (!activeOnly || (displayEvent.ShouldDisplay() && displayEvent.IsInTimeWindow())) {
						return displayEvent;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on the event's top-level key in the database.
	/// </summary>
	public static EventManager.DisplayEvent GetEventByName(string name, bool activeOnly = false) {
    	foreach (EventManager.DisplayEvent displayEvent in displayEventList) {
    		if (displayEvent.name == name) {
    			if (!activeOnly || (displayEvent.ShouldDisplay() && displayEvent.IsInTimeWindow())) {
	    			return displayEvent;
    			}
    		}
    	}
    	return null;
    }
	
	/// <summary>
	/// Every event is offered activation; ActivateIfNeeded ignores anything that is not a
	/// loot-bonus event.
	/// </summary>
	public static void ActivateGlobalEvents() {
		if (displayEventList == null) {
			return;
		}
	
		// activate global loot bonus events that are active
		foreach (EventManager.DisplayEvent displayEvent in displayEventList) {
			displayEvent.ActivateIfNeeded();
		}
	}
	
	public static void ActivateMissionEvents(string levelKey = null, EventManager.DisplayEvent mission = null) {
		if (activeMissionEvent != null) {
			Debug.LogError("ERROR: Trying to start a mission event before cleaning up previous mission event: " + activeMissionEvent.name);
			//we need this for debug on a case d-16-01837 where a player launched a level twice.
			//just calling DeactivateMissionEvents fixes the user's error, and we still need to debug the backend which would
			//send the player an event twice.
			DeactivateMissionEvents();
		}
		// find mission event based on the level key
		// we are getting the levelKey passed directly so that it is possible to launch for the chapter like split level
		// launching for level 7 on tsar bread at level 8
		if(mission != null){
			// A supplied event is used as it is, without checking its time window.
			activeMissionEvent = mission;
		} else if (displayEventList != null) {
			foreach (EventManager.DisplayEvent displayEvent in displayEventList) {
				// global are independent of particular missions so exclude them here...
				if (displayEvent.eventType != EventManager.EventMode.LOOT_BONUS_ONLY) {
					// Matches either the single levelKey or any entry in the comma-split list; the
					// loop does not stop, so the last matching event in its window wins.
					if (levelKey == displayEvent.levelKey || (displayEvent.levelKeys != null && displayEvent.levelKeys.Contains(levelKey))) {
						if (displayEvent.IsInTimeWindow()) {
							activeMissionEvent = displayEvent;
						}
					}
				}
			}
		}
		// activate the assigned event for this mission
		if (activeMissionEvent != null) {
			// If the chosen event was already started, Activate returns false and nothing is
			// reapplied.
			activeMissionEvent.Activate();
		}
	}		
	
	public static void DeactivateMissionEvents() {
		if (activeMissionEvent != null) {
			// deactivate the old mission, and noly it, not the global
			activeMissionEvent.Deactivate();
			activeMissionEvent = null;
			// we need to restore the active global if for some reason it was stomped by the mission
			// that just finished...
			if (activeGlobalEvent != null) {
				// Deactivate followed by Activate reapplies the global event's overrides, which
				// the mission's Deactivate removed by reloading design constants.
				EventManager.DisplayEvent temp = activeGlobalEvent;
				temp.Deactivate();
				temp.Activate();
			}
		}
	}
	
	public static void SpawnEventBufs(BufManager thing, EventManager.BufLocations where, bool fetchingStats = false) {
		// force check to any active global events because they can change after a -level screen is loaded, but before the next battle loads
		// (no harm in checking this every time, since all we will do is loop the displayEvent list looking for one to activate)
		ActivateGlobalEvents();

		// only one today event can be active... note these guys will return right away, when there is no active event to handle...
		if (activeGlobalEvent != null) {
			activeGlobalEvent.SpawnEventBufs(thing, where, fetchingStats);
		}
		if (activeMissionEvent != null) {
			activeMissionEvent.SpawnEventBufs(thing, where, fetchingStats);
		}
	}
	
	/// <summary>
	/// Uses Dictionary.Add, so the header must not already hold these keys, or an ArgumentException
	/// is thrown.
	/// </summary>
	public static void AddActiveEventsToHeader(Dictionary<string, string> header) {
		if (activeGlobalEvent != null) {
			header.Add("activeGlobalEvent", activeGlobalEvent.name); 
		}
		if (activeMissionEvent != null) {
			header.Add("activeMissionEvent", activeMissionEvent.name);
		}
	}

    /// <summary>
    /// Same pattern as the daily reward loader: parse now, or wait for OnDataReady with a single
    /// subscription.
    /// </summary>
    public static void LoadEventData() {
    	if (eventDataLoading) {
    		return ;
    	}
    	eventDataLoading = true;

		string fileContents = StaticDataManager.LoadDataFile("EventDb.json");

        if (fileContents == null) {
			StaticDataManager.OnDataReady -= LoadEventDbCallback;
			StaticDataManager.OnDataReady += LoadEventDbCallback;
        } else {
			LoadEventDbFromString(fileContents);
        }
    }

    public static void LoadEventDbCallback() {
		StaticDataManager.OnDataReady -= LoadEventDbCallback;
		LoadEventDbFromString(StaticDataManager.LoadDataFile("EventDb.json"));
    }

    /// <summary>
    /// Each top-level key of the JSON becomes one DisplayEvent named after that key, in file order,
    /// and the new list replaces the old one.
    /// </summary>
    public static void LoadEventDbFromString (string fileData) {
		eventData = new JSONObject(fileData, false);

		displayEventList = new List<EventManager.DisplayEvent>();

		for (int i = 0;i < eventData.list.Count; i++){
			string key = eventData.keys[i];
			JSONObject dataJson = eventData.list[i];
			displayEventList.Add(new EventManager.DisplayEvent(key, dataJson));
		}

      	StaticDataManager.SetDataLoadedFlag("EventDb", true);

        eventDataLoading = false;
    }	
}
