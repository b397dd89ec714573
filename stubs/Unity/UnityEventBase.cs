// Stand-in for the Unity engine API (UnityEngine.Events.UnityEventBase).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	// Holds the listeners added from code. Persistent listeners are those set up in the editor's
	// inspector; no scene or prefab data is loaded here, so there are none.
	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> m_Calls = new List<Delegate>();

		public int GetPersistentEventCount()
		{
			return 0;
		}

		public void RemoveAllListeners()
		{
			m_Calls.Clear();
		}
	}
}
