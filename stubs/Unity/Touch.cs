// Stand-in for the Unity engine API (UnityEngine.Touch, UnityEngine.TouchPhase).
namespace UnityEngine
{
	public struct Touch
	{
		int m_FingerId;
		Vector2 m_Position;
		TouchPhase m_Phase;

		public int fingerId
		{
			get { return m_FingerId; }
			set { m_FingerId = value; }
		}

		public Vector2 position
		{
			get { return m_Position; }
			set { m_Position = value; }
		}

		public TouchPhase phase
		{
			get { return m_Phase; }
			set { m_Phase = value; }
		}
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4
	}
}
