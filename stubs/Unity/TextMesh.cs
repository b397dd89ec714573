// Stand-in for the Unity engine API (UnityEngine.TextMesh).
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		private string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}
	}
}
