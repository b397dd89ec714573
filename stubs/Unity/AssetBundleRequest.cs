// Stand-in for the Unity engine API (UnityEngine.AssetBundleRequest).
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object[] m_Assets;

		public Object asset
		{
			get { return m_Assets != null && m_Assets.Length > 0 ? m_Assets[0] : null; }
		}
	}
}
