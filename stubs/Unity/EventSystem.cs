// Stand-in for the Unity engine API (UnityEngine.EventSystems.EventSystem).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	// There is no input module: pointer handlers are called by whoever drives the UI.
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

		// the first enabled event system
		public static EventSystem current
		{
			get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			s_EventSystems.Add(this);
		}

		protected override void OnDisable()
		{
			s_EventSystems.Remove(this);
			base.OnDisable();
		}

		// No pointer is ever raycast against the UI.
		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}
	}
}
