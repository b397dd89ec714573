// Stand-in for the Unity engine API (UnityEngine.GUISkin).
namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject
	{
		private readonly GUIStyle m_Box = new GUIStyle();

		internal GUISkin()
		{
		}

		public GUIStyle box
		{
			get { return m_Box; }
		}
	}
}
