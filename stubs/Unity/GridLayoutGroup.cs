// Stand-in for the Unity engine API (UnityEngine.UI.GridLayoutGroup).
namespace UnityEngine.UI
{
	public class GridLayoutGroup : LayoutGroup
	{
		/// <summary>
		/// These are fixed at Unity's defaults, and unlike Unity's they have no setters.
		/// </summary>
		readonly Vector2 m_CellSize = new Vector2(100f, 100f);
		readonly Vector2 m_Spacing = Vector2.zero;
		readonly int m_ConstraintCount = 2;

		public Vector2 cellSize
		{
			get { return m_CellSize; }
		}

		public Vector2 spacing
		{
			get { return m_Spacing; }
		}

		public int constraintCount
		{
			get { return m_ConstraintCount; }
		}
	}
}
