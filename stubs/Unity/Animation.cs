// Stand-in for the Unity engine API (UnityEngine.Animation).
using System.Collections.Generic;

namespace UnityEngine
{
	// Nothing is animated: Play succeeds and the clip (of no length) is over at once.
	public sealed class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationClip clip
		{
			get { return null; }
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!m_States.TryGetValue(name ?? "", out state))
				{
					state = new AnimationState();
					m_States[name ?? ""] = state;
				}
				return state;
			}
		}

		public bool Play()
		{
			return true;
		}

		public bool Play(string animation)
		{
			return true;
		}

		public void Stop()
		{
		}

		public void Rewind()
		{
		}
	}
}
