// Stand-in for the Unity engine API (UnityEngine.UI.Image).
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		Sprite m_Sprite;
		Sprite m_OverrideSprite;
		float m_FillAmount = 1f;
		bool m_PreserveAspect;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// the sprite drawn: the override when one is set, otherwise sprite
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite == null ? m_Sprite : m_OverrideSprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public bool preserveAspect
		{
			get { return m_PreserveAspect; }
			set { m_PreserveAspect = value; }
		}
	}
}
