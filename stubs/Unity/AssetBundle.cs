// Stand-in for the Unity engine API (UnityEngine.AssetBundle).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	// A bundle file is read as plain text: the names of the assets it holds, one a line. Each asset is
	// a blank placeholder prefab named after it (without its extension, as Unity names a loaded
	// prefab), which the host may dress (EngineHost.BundleAssetDresser).
	public class AssetBundle : Object
	{
		readonly List<string> m_Names = new List<string>();
		readonly Dictionary<string, GameObject> m_Loaded = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);

		internal static AssetBundle FromBytes(string name, byte[] bytes)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.name = name;
			foreach (string line in Encoding.UTF8.GetString(bytes).Split('\n'))
			{
				string n = line.Trim();
				if (n.Length > 0)
					bundle.m_Names.Add(n);
			}
			return bundle;
		}

		public bool Contains(string name)
		{
			foreach (string n in m_Names)
				if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
					return true;
			return false;
		}

		public Object[] LoadAssetWithSubAssets(string name)
		{
			if (!Contains(name))
				return new Object[0];
			GameObject asset;
			if (!m_Loaded.TryGetValue(name, out asset) || !IsAlive(asset))
			{
				asset = new GameObject(System.IO.Path.GetFileNameWithoutExtension(name), true);
				m_Loaded[name] = asset;
				if (EngineHost.BundleAssetDresser != null)
					EngineHost.BundleAssetDresser(name, asset);
			}
			// the prefab, then its components
			List<Object> assets = new List<Object> { asset };
			assets.AddRange(asset.transform.GetComponents<Component>());
			return assets.ToArray();
		}

		public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name)
		{
			AssetBundleRequest request = new AssetBundleRequest();
			request.m_Assets = LoadAssetWithSubAssets(name);
			request.m_DoneFrame = Time.frameCount + 1;
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (GameObject asset in m_Loaded.Values)
					Object.DestroyImmediate(asset);
			}
			m_Loaded.Clear();
			Object.DestroyImmediate(this);
		}
	}
}
