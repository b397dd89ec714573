// Stand-in for the Unity engine API (UnityEngine.Events.UnityEventBase).
using System;

namespace UnityEngine.Events
{
	// Persistent listeners are those set up in the editor's inspector; no scene or prefab data is
	// loaded here, so there are none.
	[Serializable]
	public abstract class UnityEventBase
	{
		public int GetPersistentEventCount()
		{
			return 0;
		}
	}
}
