// Stand-in for the Unity engine API (UnityEngine.Resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Text assets come from <EngineHost.ResourcesRoot>/<path>.json|.csv|.txt|.bytes; any other asset is a
	// blank placeholder made on first use and kept per path (a prefab is an asset GameObject named after
	// the last path part, carrying the component asked for).
	public static class Resources
	{
		static readonly string[] s_TextExtensions = { ".json", ".csv", ".txt", ".bytes" };
		static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			// A request for Object or TextAsset gives only a text file or null here, unlike Unity,
			// which returns whatever asset is stored at that path.
			if (type == typeof(Object) || type == typeof(TextAsset))
				return LoadText(path);
			if (!typeof(Object).IsAssignableFrom(type))
				return null;
			return Placeholder(path, type);
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.m_Path = path;
			request.m_Type = type;
			request.m_DoneFrame = Time.frameCount + 1;
			return request;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is unloaded in this stub, unlike Unity, which frees assets no longer
			// referenced; the operation it returns is already done.
			AsyncOperation op = new AsyncOperation();
			op.m_IsDone = true;
			return op;
		}

		static TextAsset LoadText(string path)
		{
			string basePath = Path.Combine(EngineHost.ResourcesRoot, path);
			foreach (string ext in s_TextExtensions)
			{
				string file = basePath + ext;
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllText(file));
					asset.name = Path.GetFileName(path);
					return asset;
				}
			}
			return null;
		}

		static string LastPart(string path)
		{
			int slash = path.LastIndexOf('/');
			return slash >= 0 ? path.Substring(slash + 1) : path;
		}

		static Object Placeholder(string path, Type type)
		{
			lock (s_Assets)
			{
				bool component = typeof(Component).IsAssignableFrom(type);
				string key = (component || type == typeof(GameObject) ? "prefab" : type.FullName) + ":" + path;
				Object asset;
				s_Assets.TryGetValue(key, out asset);
				if (component || type == typeof(GameObject))
				{
					GameObject prefab = asset as GameObject;
					if (!Object.IsAlive(prefab))
					{
						prefab = new GameObject(LastPart(path), true);
						Engine.ReplaceTransform(prefab, typeof(RectTransform));
						s_Assets[key] = prefab;
					}
					if (!component)
						return prefab;
					Component c = Engine.GetComponent(prefab, type);
					if (c == null && !type.IsAbstract && !type.IsInterface)
					{
						c = Engine.AddComponent(prefab, type);
						// a loaded asset has been deserialized
						ISerializationCallbackReceiver receiver = c as ISerializationCallbackReceiver;
						if (receiver != null)
						{
							try
							{
								receiver.OnAfterDeserialize();
							}
							catch (Exception e)
							{
								Engine.ReportException(e);
							}
						}
					}
					return c;
				}
				if (Object.IsAlive(asset))
					return asset;
				if (type.IsAbstract)
					return null;
				if (typeof(ScriptableObject).IsAssignableFrom(type))
					asset = ScriptableObject.CreateInstance(type);
				else
				{
					try
					{
						asset = (Object)Activator.CreateInstance(type, true);
					}
					catch (MissingMethodException)
					{
						asset = (Object)RuntimeHelpers.GetUninitializedObject(type);
					}
				}
				asset.name = LastPart(path);
				s_Assets[key] = asset;
				return asset;
			}
		}

		internal static void ClearCache()
		{
			lock (s_Assets)
				s_Assets.Clear();
		}
	}
}
