// Stand-in for the Unity engine API (UnityEngine.CanvasGroup).
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		float m_Alpha = 1f;
		bool m_Interactable = true;

		public float alpha
		{
			get { return m_Alpha; }
			set { m_Alpha = value; }
		}

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}
	}
}
