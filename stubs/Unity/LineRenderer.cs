// Stand-in for the Unity engine API (UnityEngine.LineRenderer).
using System.Collections.Generic;

namespace UnityEngine
{
	public class LineRenderer : Renderer
	{
		private readonly List<Vector3> m_Positions = new List<Vector3>();
		private bool m_UseWorldSpace = true;

		public bool useWorldSpace
		{
			get { return m_UseWorldSpace; }
			set { m_UseWorldSpace = value; }
		}

		/// <summary>
		/// This grows the list, whereas Unity needs index below positionCount.
		/// </summary>
		public void SetPosition(int index, Vector3 position)
		{
			while (m_Positions.Count <= index)
				m_Positions.Add(Vector3.zero);
			m_Positions[index] = position;
		}
	}
}
