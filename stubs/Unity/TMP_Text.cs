// Stand-in for the Unity engine API (TMPro.TMP_Text).
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		string m_Text = "";

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}
	}
}
