// Stand-in for the Unity engine API (UnityEngine.GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		// an asset (a Resources prefab placeholder): in no scene, receives no messages
		internal bool m_IsAsset;
		string m_Tag = "Untagged";
		int m_Layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			Engine.InitGameObject(this, false);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			Engine.InitGameObject(this, asset);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return Engine.IsActiveInHierarchy(this); }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is accepted, unlike Unity, which throws when the tag is not defined.
			set { m_Tag = value; }
		}

		public int layer
		{
			get { return m_Layer; }
			// This stub stores any value; Unity reports an error for a layer outside 0 to 31.
			set { m_Layer = value; }
		}

		public void SetActive(bool value)
		{
			Engine.SetActive(this, value);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.AddComponent(this, typeof(T));
		}

		public T GetComponent<T>()
		{
			return (T)(object)Engine.GetComponent(this, typeof(T));
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)Engine.GetComponentInChildren(this, typeof(T));
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			Engine.CollectComponents(this, typeof(T), list, true, includeInactive);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			Engine.CollectComponents(this, typeof(T), results, true, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)Engine.GetComponentInParent(this, typeof(T));
		}
	}
}
