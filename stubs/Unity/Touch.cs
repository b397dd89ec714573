// Stand-in for the Unity engine API (UnityEngine.Touch, UnityEngine.TouchPhase).
namespace UnityEngine
{
	public struct Touch
	{
		int m_FingerId;
		Vector2 m_Position;
		TouchPhase m_Phase;

		internal Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			m_FingerId = fingerId;
			m_Position = position;
			m_Phase = phase;
		}

		public int fingerId
		{
			get { return m_FingerId; }
		}

		public Vector2 position
		{
			get { return m_Position; }
		}

		public TouchPhase phase
		{
			get { return m_Phase; }
		}
	}

	/// <summary>
	/// Unity also has Stationary = 2, which this stub lacks.
	/// </summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Ended = 3,
		Canceled = 4
	}
}
