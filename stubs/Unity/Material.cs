// Stand-in for the Unity engine API (UnityEngine.Material).
using System.Collections.Generic;

namespace UnityEngine
{
	// Shader properties are kept by name; nothing is drawn.
	public class Material : Object
	{
		private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		private readonly Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

		// A blank material (placeholder for missing art).
		internal Material()
		{
		}

		public Material(Material source)
		{
			if (ReferenceEquals(source, null))
				return;
			name = source.name;
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_TextureScales = new Dictionary<string, Vector2>(source.m_TextureScales);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get
			{
				Texture t;
				return m_Textures.TryGetValue("_MainTex", out t) ? t : null;
			}
			set { SetTexture("_MainTex", value); }
		}

		public void SetFloat(string name, float value)
		{
			m_Floats[name] = value;
		}

		public float GetFloat(string name)
		{
			float f;
			return m_Floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetColor(string name, Color value)
		{
			m_Colors[name] = value;
		}

		private Color GetColor(string name)
		{
			Color c;
			return m_Colors.TryGetValue(name, out c) ? c : Color.white;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Textures[name] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			m_TextureScales[name] = value;
		}

		public Vector2 GetTextureScale(string name)
		{
			Vector2 s;
			return m_TextureScales.TryGetValue(name, out s) ? s : new Vector2(1f, 1f);
		}
	}
}
