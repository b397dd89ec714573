// Stand-in for the Unity engine API (UnityEngine.AnimatorStateInfo).
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		private int m_FullPath;
		private float m_Length;
		private float m_NormalizedTime;

		internal AnimatorStateInfo(int fullPathHash, float length, float normalizedTime)
		{
			m_FullPath = fullPathHash;
			m_Length = length;
			m_NormalizedTime = normalizedTime;
		}

		public int fullPathHash { get { return m_FullPath; } }
		public float length { get { return m_Length; } }
		public float normalizedTime { get { return m_NormalizedTime; } }
	}
}
