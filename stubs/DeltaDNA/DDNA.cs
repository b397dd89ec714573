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

		/// <summary>Events are not stamped here, so the clock is not used.</summary>
		public void SetTimestampFunc(Func<DateTime?> func)
		{
		}

		public void RecordEvent(GameEvent gameEvent)
		{
			RecordedEvents.Add(gameEvent);
		}
	}
}
