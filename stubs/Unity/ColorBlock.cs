// Stand-in for the Unity engine API (UnityEngine.UI.ColorBlock).
namespace UnityEngine.UI
{
	/// <summary>
	/// Unlike Unity's, this stub has no defaultColorBlock preset; new values start zeroed.
	/// </summary>
	public struct ColorBlock
	{
		Color m_NormalColor;
		Color m_HighlightedColor;
		Color m_PressedColor;
		Color m_DisabledColor;
		float m_ColorMultiplier;
		float m_FadeDuration;

		public Color normalColor
		{
			get { return m_NormalColor; }
			set { m_NormalColor = value; }
		}

		public Color highlightedColor
		{
			get { return m_HighlightedColor; }
			set { m_HighlightedColor = value; }
		}

		public Color pressedColor
		{
			get { return m_PressedColor; }
			set { m_PressedColor = value; }
		}

		public Color disabledColor
		{
			get { return m_DisabledColor; }
			set { m_DisabledColor = value; }
		}

		public float colorMultiplier
		{
			get { return m_ColorMultiplier; }
			set { m_ColorMultiplier = value; }
		}

		public float fadeDuration
		{
			get { return m_FadeDuration; }
			set { m_FadeDuration = value; }
		}
	}
}
