// Stand-in for the Unity engine API (UnityEngine.UI.Text).
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		string m_Text = "";
		readonly int m_FontSize = 14;

		// null is kept as the empty string
		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font
		{
			get { return null; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
		}

		public FontStyle fontStyle
		{
			get { return FontStyle.Normal; }
		}
	}
}
