// Stand-in for the Unity engine API (UnityEngine.UI.LayoutGroup).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// Children are not moved: the settings are kept for the code that reads them.
	public abstract class LayoutGroup : UIBehaviour
	{
		readonly RectOffset m_Padding = new RectOffset();

		public RectOffset padding
		{
			get { return m_Padding; }
		}
	}
}
