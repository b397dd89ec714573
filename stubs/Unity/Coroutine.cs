// Stand-in for the Unity engine API (UnityEngine.Coroutine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		// what the routine yielded last and waits on
		internal object m_Waiting;
		internal float m_WaitUntil;
		internal int m_FrameYielded;
		// coroutines waiting on this one to end
		internal List<Coroutine> m_Waiters;

		internal Coroutine()
		{
		}
	}
}
