// Stand-in for the Unity engine API (UnityEngine.UI.ScrollRect).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Nothing is laid out or dragged: the scroll positions (0 = left/bottom, 1 = right/top) start
	// at the top left, the vertical one is kept as set, and the layout passes do nothing.
	public class ScrollRect : UIBehaviour
	{
		bool m_Horizontal = true;
		bool m_Vertical = true;
		float m_VerticalNormalizedPosition = 1f;

		public RectTransform content
		{
			get { return null; }
		}

		public bool horizontal
		{
			get { return m_Horizontal; }
			set { m_Horizontal = value; }
		}

		public bool vertical
		{
			get { return m_Vertical; }
			set { m_Vertical = value; }
		}

		public float horizontalNormalizedPosition
		{
			get { return 0f; }
		}

		public float verticalNormalizedPosition
		{
			get { return m_VerticalNormalizedPosition; }
			set { m_VerticalNormalizedPosition = value; }
		}

		public virtual void Rebuild(CanvasUpdate executing)
		{
		}

		public virtual void LayoutComplete()
		{
		}

		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public virtual void CalculateLayoutInputVertical()
		{
		}

		public virtual void SetLayoutHorizontal()
		{
		}

		public virtual void SetLayoutVertical()
		{
		}
	}
}
