// Plain stand-in for the deltaDNA analytics SDK: records events locally (in memory), sends nothing.
using System;
using System.Collections.Generic;

namespace DeltaDNA
{
	public class DDNA
	{
		private static readonly DDNA instance = new DDNA();

		public static DDNA Instance
		{
			get { return instance; }
		}

		private Func<DateTime?> timestampFunc;

		public bool HasStarted { get; private set; }

		/// <summary>A new id for each StartSDK; null while stopped.</summary>
		public string SessionID { get; private set; }

		public string ClientVersion { get; set; }

		/// <summary>Every event passed to RecordEvent, oldest first.</summary>
		public List<GameEvent> RecordedEvents { get; private set; }

		private DDNA()
		{
			RecordedEvents = new List<GameEvent>();
		}

		/// <summary>Starts a session for userId; the keys and addresses are not used, nothing is sent.</summary>
		public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
		{
			HasStarted = true;
			SessionID = Guid.NewGuid().ToString();
		}

		public void StopSDK()
		{
			HasStarted = false;
			SessionID = null;
		}

		public void SetTimestampFunc(Func<DateTime?> func)
		{
			timestampFunc = func;
		}

		/// <summary>Stamps the event (with the timestamp function when one is set) and keeps it.</summary>
		public void RecordEvent(GameEvent gameEvent)
		{
			DateTime? time = timestampFunc != null ? timestampFunc() : null;
			gameEvent.Timestamp = time ?? DateTime.UtcNow;
			RecordedEvents.Add(gameEvent);
		}
	}
}
