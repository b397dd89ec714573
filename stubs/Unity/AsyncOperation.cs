// Stand-in for the Unity engine API (UnityEngine.AsyncOperation).
namespace UnityEngine
{
	public class AsyncOperation
	{
		internal bool m_IsDone;
		// frame from which the operation counts as done (-1: done when m_IsDone is set)
		internal int m_DoneFrame = -1;

		public bool isDone
		{
			get
			{
				if (!m_IsDone && m_DoneFrame >= 0 && Time.frameCount >= m_DoneFrame)
					Complete();
				return m_IsDone;
			}
		}

		internal virtual void Complete()
		{
			m_IsDone = true;
		}
	}
}
