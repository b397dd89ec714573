// Stand-in for the Unity engine API (UnityEngine.BoxCollider).
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		/// <summary>
		/// Fixed at zero here; Unity's center can be set.
		/// </summary>
		private readonly Vector3 m_Center = Vector3.zero;
		private Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override Bounds ComputeBounds()
		{
			return WorldBox(m_Center, m_Size);
		}
	}
}
