// Stand-in for the Unity engine API (UnityEngine.AnimationState).
namespace UnityEngine
{
	public sealed class AnimationState
	{
		private float m_NormalizedTime;

		internal AnimationState()
		{
		}

		public float normalizedTime
		{
			get { return m_NormalizedTime; }
			set { m_NormalizedTime = value; }
		}
	}
}
