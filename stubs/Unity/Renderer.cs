// Stand-in for the Unity engine API (UnityEngine.Renderer).
namespace UnityEngine
{
	// Nothing is drawn; the renderer keeps its materials and enabled flag.
	public class Renderer : Component
	{
		private bool m_Enabled = true;
		private Material[] m_Materials = new Material[1];
		private bool m_Instanced;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				m_Materials[0] = value;
				m_Instanced = false;
			}
		}

		// As Unity: the first read makes the renderer's own copies of its shared materials.
		// A renderer without material gets a blank one.
		public Material material
		{
			get
			{
				InstanceMaterials();
				return m_Materials[0];
			}
			set
			{
				sharedMaterial = value;
				m_Instanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				InstanceMaterials();
				return (Material[])m_Materials.Clone();
			}
		}

		private void InstanceMaterials()
		{
			if (m_Instanced)
				return;
			if (m_Materials.Length == 0)
				m_Materials = new Material[1];
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material shared = m_Materials[i];
				Material copy = shared != null ? new Material(shared) : new Material();
				if (shared != null)
					copy.name = shared.name + " (Instance)";
				m_Materials[i] = copy;
			}
			m_Instanced = true;
		}
	}
}
