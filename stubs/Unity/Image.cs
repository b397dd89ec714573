// Stand-in for the Unity engine API (UnityEngine.UI.Image).
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		Sprite m_Sprite;
		float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// the sprite drawn: no override is set, so it is sprite
		public Sprite overrideSprite
		{
			get { return m_Sprite; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		public bool preserveAspect
		{
			get { return false; }
		}
	}
}
