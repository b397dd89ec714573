// Stand-in for the Unity engine API (UnityEngine.Component).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		// the GameObject (and component type) the engine is creating a component for
		[ThreadStatic] internal static GameObject s_Constructing;
		[ThreadStatic] internal static Type s_ConstructingType;

		internal GameObject m_GameObject;

		public Component()
		{
			if (GetType() == s_ConstructingType)
				m_GameObject = s_Constructing;
		}

		public override string name
		{
			get { return m_GameObject != null ? m_GameObject.name : base.name; }
			set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
		}

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject != null ? m_GameObject.transform : null; }
		}

		/// <summary>
		/// Read-only in this stub; Unity's Component.tag also has a setter that changes the
		/// GameObject's tag.
		/// </summary>
		public string tag
		{
			get { return m_GameObject != null ? m_GameObject.tag : "Untagged"; }
		}

		public T GetComponent<T>()
		{
			return m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T);
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			if (m_GameObject != null)
				Engine.CollectComponents(m_GameObject, typeof(T), list, false, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject != null ? m_GameObject.GetComponentInChildren<T>() : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>() : new T[0];
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject != null ? m_GameObject.GetComponentInParent<T>() : default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			if (m_GameObject != null)
				Engine.CollectComponentsInParent(m_GameObject, typeof(T), list, includeInactive);
			return list.ToArray();
		}

		// The code sends only with DontRequireReceiver: a missing receiver is not reported.
		public void SendMessage(string methodName, SendMessageOptions options)
		{
			if (m_GameObject != null)
				Engine.SendMessage(m_GameObject, methodName);
		}
	}
}
