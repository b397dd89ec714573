// Stand-in for the Unity engine API (UnityEngine.Events.UnityEvent).
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			m_Calls.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			m_Calls.Remove(call);
		}

		// Listeners added or removed by a listener take effect from the next Invoke.
		public void Invoke()
		{
			Delegate[] calls = m_Calls.ToArray();
			for (int i = 0; i < calls.Length; i++)
				((UnityAction)calls[i])();
		}
	}
}
