// Stand-in for the Unity engine API (UnityEngine.TextAsset).
namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string m_Text;

		internal TextAsset(string text)
		{
			m_Text = text;
		}

		public string text
		{
			get { return m_Text; }
		}
	}
}
