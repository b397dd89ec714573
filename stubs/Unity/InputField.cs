// Stand-in for the Unity engine API (UnityEngine.UI.InputField).
namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		string m_Text = "";
		Text m_TextComponent;

		// null is kept as the empty string
		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		// the Text that shows what was typed
		public Text textComponent
		{
			get { return m_TextComponent; }
			set { m_TextComponent = value; }
		}
	}
}
