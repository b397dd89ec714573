// Stand-in for the Unity engine API (UnityEngine.Events.UnityEvent).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		// The code adds no listeners and there are no persistent ones, so there is nothing to call.
		public void Invoke()
		{
		}
	}
}
