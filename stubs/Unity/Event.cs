// Stand-in for the Unity engine API (UnityEngine.Event).
namespace UnityEngine
{
	// The IMGUI event being processed. No input reaches the stand-in, so the current event is
	// always a layout pass without a key.
	public sealed class Event
	{
		private static readonly Event s_Current = new Event();

		private EventType m_Type = EventType.Layout;
		private KeyCode m_KeyCode = KeyCode.None;

		private Event()
		{
		}

		public static Event current
		{
			get { return s_Current; }
		}

		public EventType type
		{
			get { return m_Type; }
		}

		public KeyCode keyCode
		{
			get { return m_KeyCode; }
		}
	}
}
