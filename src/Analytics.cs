/*
 * Records each gameplay event in two forms at once: a JSON object appended to a static in-memory
 * queue, and a DeltaDNA GameEvent passed to DDNA.Instance.RecordEvent. The JSON form keeps
 * PascalCase keys and stores values as strings. The DeltaDNA form lowercases the first letter of
 * each name and passes most values through with their own types. The mission and room loggers fill
 * both forms through paired AddCharacterAndLevelStats and AddMissionSummaryStats overloads, which
 * read from LevelLoader, GameManager and Level. FlushAnalyticQueueToServer later drains the queue
 * into a single request for ClientRequests.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DeltaDNA;

public static class Analytics
{	
	#region Member Variables
	/// <summary>
	/// Entries stay here in logging order until FlushAnalyticQueueToServer drains them; nothing
	/// else in this class removes them.
	/// </summary>
	private static LinkedList<JSONObject> queuedEntries = new LinkedList<JSONObject>();
	#endregion
	
	#region Public Methods
	
	/// <summary>
	/// Lowercases only the first character, so "MissionStart" becomes "missionStart" and "A"
	/// becomes "a". A null or empty input is returned as given.
	/// </summary>
	public static string DeltaDnaString(string input)
	{
		return input != null && input.Length > 0
			? input.Substring(0, 1).ToLower() + input.Substring(1) : input;
	}
	
	/// <summary>
	/// keyValueParms is read as alternating key and value items. Keys are converted with ToString,
	/// and values are stringified for the JSON entry but passed unchanged to DeltaDNA.
	/// </summary>
	public static void LogAnalytic(string type, params object[] keyValueParms)
	{
		ModeManager.DeltaDNA(); // Verifies DDNA has initialized
		
		// Some analytics occur before its intialized ... ignore those.
		if(!DeltaDNA.DDNA.Instance.HasStarted)
			return;
		
		// The JSON entry keeps the caller's spelling of the type and keys, while the DeltaDNA
		// event gets the first-letter-lowercased names.
		JSONObject newEntry = new JSONObject(JSONObject.Type.OBJECT);
		newEntry.AddField("type", type);
		
		var ddnaEvent = new GameEvent(DeltaDnaString(type));
		
		// Stepping by two with i + 1 < Length drops an unpaired trailing item. For example,
		// ("Gold", 5, "Extra") yields only Gold=5.
		for(int i = 0; i + 1 < keyValueParms.Length; i+=2)
		{
			string key = keyValueParms[i].ToString();
			var val = keyValueParms[i + 1];

			newEntry.AddField(key, val.ToString());
			
			ddnaEvent.AddParam(DeltaDnaString(key), val);
		}			
		
		// This point is reached only after the HasStarted check passes, so an event dropped before
		// DeltaDNA starts is neither queued nor recorded.
		queuedEntries.AddLast(newEntry);
		
		// New analytic system
		DeltaDNA.DDNA.Instance.RecordEvent(ddnaEvent);
	}
	
	/// <summary>
	/// Hands the request, its timer and a label to ClientRequests.DidRequestError and does nothing
	/// else; the drained entries are not put back here.
	/// </summary>
	private static void FlushAnalyticQueueToServerCallback(WWW request, float timer)
	{
		ClientRequests.DidRequestError(request, timer, "FlushAnalyticQueueToServerCallback");
	}
	
	public static void FlushAnalyticQueueToServer()
	{
		// With an empty queue, no request is built or sent.
		if (queuedEntries.Count == 0)
		{
			return;
		}

		JSONObject analyticRequestJson = new JSONObject(JSONObject.Type.OBJECT);
		JSONObject analyticJson = new JSONObject(JSONObject.Type.ARRAY);
		
		// Taking nodes from the front keeps the array in logging order. The queue is already empty
		// when the request is handed off, so entries logged afterwards go into the next flush.
		while (queuedEntries.Count > 0)
		{
			LinkedListNode<JSONObject> first = queuedEntries.First;
			analyticJson.Add(first.Value);
			queuedEntries.RemoveFirst();
		}

		// The request body has the shape {"Analytics":[entry, entry, ...]}.
		analyticRequestJson.AddField("Analytics", analyticJson);
		
		ClientRequests.Instance.FlushAnalyticQueueToServer(FlushAnalyticQueueToServerCallback, analyticRequestJson);
	}
	
	/// <summary>
	/// JSON overload. It adds no fields unless both level and character are non-null, but the pet
	/// lookup still runs when only character is present.
	/// </summary>
	public static void AddCharacterAndLevelStats(JSONObject entry, LevelDetails level, CharacterJaltaria character)
	{
		string pet = "None";
		// The PET slot is read as the pet. A shorter array or an unknown id leaves "None".
		if (character != null && character.EquippedIds.Length > (int)EquipSlot.PET)
		{
			LootItem pe = LootItem.GetItemById(character.EquippedIds[(int)EquipSlot.PET]);
			
			if (pe != null)
			{
				pet = pe.name;
			}
		}
		
		// Mode is derived from botCount: any nonzero count gives "Campaign", and 0 gives
		// "Endless". EntryPoint depends only on AccountManager.Instance.ChallengeMode.
		if(level != null && character != null)
		{
			entry.AddField("LevelID", level.key);
			entry.AddField("Mode", level.botCount != 0 ? "Campaign" : "Endless");
			entry.AddField("EntryPoint", AccountManager.Instance.ChallengeMode ? "ChallengeMode" : "SinglePlayer");
			entry.AddField("Character", character.Meta.id.ToString());
			entry.AddField("CharacterTier", character.SelectedTier.ToString());
			entry.AddField("CharacterXP", character.XP.ToString());
			entry.AddField("CharacterLevel", character.Level.ToString());
			entry.AddField("Pet", pet);
		}
	}

    /// <summary>
    /// DeltaDNA twin of the JSON overload, with the same gating and pet rule. Here tier, XP and
    /// level are passed as raw values, while the character id is still a string. Keep the two
    /// overloads' fields in step.
    /// </summary>
    public static void AddCharacterAndLevelStats(GameEvent ddnaEvent, LevelDetails level, CharacterJaltaria character)
	{
		string pet = "None";
		if (character != null && character.EquippedIds.Length > (int)EquipSlot.PET)
		{
			LootItem pe = LootItem.GetItemById(character.EquippedIds[(int)EquipSlot.PET]);
			
			if (pe != null)
			{
				pet = pe.name;
			}
		}
		
		if(level != null && character != null)
		{
			ddnaEvent.AddParam("levelID", level.key);
	        ddnaEvent.AddParam("mode", level.botCount != 0 ? "Campaign" : "Endless");
	        ddnaEvent.AddParam("entryPoint", AccountManager.Instance.ChallengeMode ? "ChallengeMode" : "SinglePlayer");
			ddnaEvent.AddParam("character", character.Meta.id.ToString());
			ddnaEvent.AddParam("characterTier", character.SelectedTier);
			ddnaEvent.AddParam("characterXP", character.XP);
			ddnaEvent.AddParam("characterLevel", character.Level);
			ddnaEvent.AddParam("pet", pet);
		}
	}
	
	/// <summary>
	/// Reads the live GameManager, Player and Level singletons, so it is only meaningful while a
	/// mission is loaded.
	/// </summary>
	public static void AddMissionSummaryStats(JSONObject entry)
	{
		entry.AddField("RoomCount", GameManager.Instance.RoomsEntered.ToString());
		entry.AddField("RoomWeights", GameManager.Instance.RoomWeights.ToString());
		entry.AddField("Checkpoints", GameManager.Instance.CheckPointsReached.ToString());
		// Times are rounded up, so a MissionTimer of 12.1 is stored as "13".
		entry.AddField("TimeRemaining", Mathf.CeilToInt(GameManager.Instance.MissionTimer).ToString());
		entry.AddField("TimeElapsed", Mathf.CeilToInt(GameManager.Instance.TimeElapsed).ToString());
		entry.AddField("BotSpawned", Level.Instance.botSpawnCount.ToString());
		entry.AddField("BotsKilled", GameManager.Instance.BotsKilled.ToString());
		entry.AddField("MaxCombo", GameManager.Instance.Player.MaxComboCount.ToString());
		entry.AddField("PlayerDied", GameManager.Instance.Player.IsDead.ToString());
		entry.AddField("SwipeCount", GameManager.Instance.SwipeCount.ToString());
	}

    public static void AddMissionSummaryStats(GameEvent ddnaEvent)
    {
        ddnaEvent.AddParam("roomCount", GameManager.Instance.RoomsEntered);
        ddnaEvent.AddParam("roomWeights", GameManager.Instance.RoomWeights);
        ddnaEvent.AddParam("checkpoints", GameManager.Instance.CheckPointsReached);
        ddnaEvent.AddParam("timeRemaining", Mathf.CeilToInt(GameManager.Instance.MissionTimer));
        ddnaEvent.AddParam("timeElapsed", Mathf.CeilToInt(GameManager.Instance.TimeElapsed));
        ddnaEvent.AddParam("botSpawned", Level.Instance.botSpawnCount);
        ddnaEvent.AddParam("botsKilled", GameManager.Instance.BotsKilled);
        ddnaEvent.AddParam("maxCombo", GameManager.Instance.Player.MaxComboCount);
        ddnaEvent.AddParam("playerDied", GameManager.Instance.Player.IsDead);
        ddnaEvent.AddParam("swipeCount", GameManager.Instance.SwipeCount);
    }

	/// <summary>
	/// Unlike LogAnalytic, this path does not check DDNA HasStarted before recording. Level and
	/// character come from the caller rather than from LevelLoader.
	/// </summary>
	public static void LogMissionStart(LevelDetails level, CharacterJaltaria character)
	{
		JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
		entry.AddField("type", "MissionStart");
		
		var ddnaEvent = new GameEvent("missionStart");
		
		AddCharacterAndLevelStats(entry, level, character);
		AddCharacterAndLevelStats(ddnaEvent, level, character);
		queuedEntries.AddLast(entry);
		
		DeltaDNA.DDNA.Instance.RecordEvent(ddnaEvent);
	}
		
	/// <summary>
	/// Builds the same entry as LogMissionComplete, including end-of-mission summary counters; only
	/// the type name differs.
	/// </summary>
	public static void LogMissionFail()
	{
		JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
		entry.AddField("type", "MissionFail");
		
		var ddnaEvent = new GameEvent("missionFail");

		AddCharacterAndLevelStats(entry, LevelLoader.Level, LevelLoader.Character);
		AddCharacterAndLevelStats(ddnaEvent, LevelLoader.Level, LevelLoader.Character);
		AddMissionSummaryStats(entry);
		AddMissionSummaryStats(ddnaEvent);
		queuedEntries.AddLast(entry);
		
		DeltaDNA.DDNA.Instance.RecordEvent(ddnaEvent);
	}
	
	public static void LogMissionComplete()
	{
		JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
		entry.AddField("type", "MissionComplete");
		
		var ddnaEvent = new GameEvent("missionComplete");
		
		AddCharacterAndLevelStats(entry, LevelLoader.Level, LevelLoader.Character);
		AddCharacterAndLevelStats(ddnaEvent, LevelLoader.Level, LevelLoader.Character);
		AddMissionSummaryStats(entry);
		AddMissionSummaryStats(ddnaEvent);
		queuedEntries.AddLast(entry);
		
		DeltaDNA.DDNA.Instance.RecordEvent(ddnaEvent);
	}

	/// <summary>
	/// Adds room-specific fields on top of the mission fields. The values are computed against
	/// GameManager's last-room markers, which this method only reads and never updates.
	/// </summary>
	public static void LogRoomCompleted(LevelSegment completedRoom)
	{
		JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
		entry.AddField("type", "RoomComplete");
		
		var ddnaEvent = new GameEvent("roomComplete");
		
		AddCharacterAndLevelStats(entry, LevelLoader.Level, LevelLoader.Character);
		AddCharacterAndLevelStats(ddnaEvent, LevelLoader.Level, LevelLoader.Character);
		AddMissionSummaryStats(entry);
		AddMissionSummaryStats(ddnaEvent);

		var roomName = completedRoom.RoomName;
		entry.AddField("RoomName", roomName);
		ddnaEvent.AddParam("roomName", roomName);

		entry.AddField("IsCheckPoint", completedRoom.isCheckpointSegment.ToString());
		ddnaEvent.AddParam("isCheckPoint", completedRoom.isCheckpointSegment);

		// Per-room swipes are the running total minus the count at the last room mark. For
		// example, 40 - 31 gives 9.
		entry.AddField("RoomSwipeCount", (GameManager.Instance.SwipeCount - GameManager.Instance.LastRoomSwipeCount).ToString());
		ddnaEvent.AddParam("roomSwipeCount", GameManager.Instance.SwipeCount - GameManager.Instance.LastRoomSwipeCount);

		entry.AddField("RoomTimeElapsed", (GameManager.Instance.TimeElapsed - GameManager.Instance.LastRoomTime).ToString());
		ddnaEvent.AddParam("roomTimeElapsed", GameManager.Instance.TimeElapsed - GameManager.Instance.LastRoomTime);

		queuedEntries.AddLast(entry);
		
		DeltaDNA.DDNA.Instance.RecordEvent(ddnaEvent);
		
		// The FPS event is sent to DeltaDNA only and is never queued as JSON. The 0.01 threshold
		// keeps the divisor away from zero. For example, 300 frames over 10 seconds reports 30.
		if (GameManager.Instance.RoomFrameTimes > 0.01f)
		{
			var ddnaFps = new GameEvent("roomFPS");

			ddnaFps.AddParam("roomName", roomName);
			// Here roomTimeElapsed is RoomFrameTimes, not the TimeElapsed difference used in the
			// roomComplete event above.
			ddnaFps.AddParam("roomTimeElapsed", GameManager.Instance.RoomFrameTimes);
			ddnaFps.AddParam("roomFps", GameManager.Instance.RoomFrameCount / GameManager.Instance.RoomFrameTimes);
			ddnaFps.AddParam("deviceModel", SystemInfo.deviceModel);
			ddnaFps.AddParam("platform", Application.platform.ToString());
			
			DeltaDNA.DDNA.Instance.RecordEvent(ddnaFps);
		}
	}
	#endregion
}
