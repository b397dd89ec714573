// Stand-in for the Unity engine API (UnityEngine.UI.Slider).
namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		float m_MinValue = 0f;
		float m_MaxValue = 1f;
		float m_Value;

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; m_Value = Clamp(m_Value); }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; m_Value = Clamp(m_Value); }
		}

		// kept within [minValue, maxValue]
		public virtual float value
		{
			get { return m_Value; }
			// Setting the value raises no onValueChanged here, unlike Unity's Slider.
			set { m_Value = Clamp(value); }
		}

		float Clamp(float v)
		{
			return Mathf.Clamp(v, m_MinValue, m_MaxValue);
		}
	}
}
