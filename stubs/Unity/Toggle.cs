// Stand-in for the Unity engine API (UnityEngine.UI.Toggle).
namespace UnityEngine.UI
{
	public class Toggle : Selectable
	{
		bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set { m_IsOn = value; }
		}
	}
}
