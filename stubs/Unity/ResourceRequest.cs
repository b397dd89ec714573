// Stand-in for the Unity engine API (UnityEngine.ResourceRequest).
using System;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal string m_Path;
		internal Type m_Type;
		Object m_Asset;

		public Object asset
		{
			get
			{
				if (!isDone)
					Complete();
				return m_Asset;
			}
		}

		internal override void Complete()
		{
			if (!m_IsDone)
				m_Asset = Resources.Load(m_Path, m_Type);
			base.Complete();
		}
	}
}
