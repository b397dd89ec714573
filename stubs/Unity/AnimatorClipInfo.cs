// Stand-in for the Unity engine API (UnityEngine.AnimatorClipInfo).
namespace UnityEngine
{
	public struct AnimatorClipInfo
	{
		private AnimationClip m_Clip;

		internal AnimatorClipInfo(AnimationClip clip)
		{
			m_Clip = clip;
		}

		public AnimationClip clip { get { return m_Clip; } }
	}
}
