// Stand-in for the Unity engine API (the engine's object model, player loop and coroutine scheduler behind UnityEngine.Object and MonoBehaviour).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// scene root objects in hierarchy order (assets are not in the scene)
		internal static readonly List<GameObject> s_Roots = new List<GameObject>();
		// every live MonoBehaviour of the scene, in creation order
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly HashSet<GameObject> s_DontDestroy = new HashSet<GameObject>(ReferenceEqualityComparer.Instance);
		internal static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
		internal static string s_PendingScene;
		internal static string s_ActiveScene = "";
		internal static int s_ExceptionCount;
		static float s_FixedAccumulator;

		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public int frame;
		}

		// ---------------------------------------------------------------- messages

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_MessageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// The most-derived declaration of a parameterless (or one-bool) message below the engine base class.
		internal static MethodInfo FindMessage(Type type, string name, Type stopAt, Type[] parameters)
		{
			Dictionary<string, MethodInfo> table;
			lock (s_MessageCache)
			{
				if (!s_MessageCache.TryGetValue(type, out table))
				{
					table = new Dictionary<string, MethodInfo>();
					s_MessageCache[type] = table;
				}
				MethodInfo found;
				string key = (parameters.Length == 0 ? name : name + "(" + parameters[0].Name + ")") + "/" + stopAt.Name;
				if (table.TryGetValue(key, out found))
					return found;
				for (Type t = type; t != null && t != stopAt; t = t.BaseType)
				{
					found = t.GetMethod(name, kDeclared, null, parameters, null);
					if (found != null)
						break;
				}
				table[key] = found;
				return found;
			}
		}

		static readonly Type[] s_NoTypes = new Type[0];
		static readonly Type[] s_BoolType = new Type[] { typeof(bool) };

		static object CallMessage(Object target, string name)
		{
			Type stopAt = target is MonoBehaviour ? typeof(MonoBehaviour) : typeof(ScriptableObject);
			MethodInfo m = FindMessage(target.GetType(), name, stopAt, s_NoTypes);
			if (m == null)
				return null;
			return Call(target, m, null);
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			}
			catch (Exception e)
			{
				ReportException(e);
				return null;
			}
		}

		internal static void ReportException(Exception e)
		{
			s_ExceptionCount++;
			Debug.LogException(e);
		}

		internal static void SendScriptableObjectMessage(ScriptableObject so, string name)
		{
			CallMessage(so, name);
		}

		static bool Receives(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			return !mb.m_Destroyed && go != null && !go.m_Destroyed && !go.m_IsAsset;
		}

		// List.Remove compares with Object.Equals, under which all destroyed objects are equal
		internal static bool RemoveRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (ReferenceEquals(list[i], item))
				{
					list.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		static int IndexOfRef<T>(List<T> list, T item) where T : class
		{
			for (int i = 0; i < list.Count; i++)
				if (ReferenceEquals(list[i], item))
					return i;
			return -1;
		}

		// ---------------------------------------------------------------- objects

		internal static void InitGameObject(GameObject go, bool asset)
		{
			go.m_IsAsset = asset;
			Transform t = new Transform();
			t.m_GameObject = go;
			go.m_Transform = t;
			go.m_Components.Add(t);
			if (!asset)
				s_Roots.Add(go);
		}

		internal static bool IsActiveInHierarchy(GameObject go)
		{
			while (go != null)
			{
				if (!go.m_ActiveSelf || go.m_Destroyed)
					return false;
				Transform p = go.m_Transform.m_Parent;
				go = p != null ? p.m_GameObject : null;
			}
			return true;
		}

		// UI components live on a RectTransform, as in the editor
		static bool NeedsRectTransform(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				string ns = t.Namespace;
				if (t.Assembly == typeof(Object).Assembly && (ns == "UnityEngine.UI" || ns == "TMPro"))
					return true;
				if (t == typeof(Canvas))
					return true;
			}
			return false;
		}

		// Swaps the GameObject's Transform for one of the given Transform subclass, keeping place, parent and children.
		internal static Transform ReplaceTransform(GameObject go, Type type)
		{
			Transform old = go.m_Transform;
			if (type.IsInstanceOfType(old))
				return old;
			Transform t = (Transform)CreateInstance(type, go);
			if (t == null)
				return old;
			t.m_LocalPosition = old.m_LocalPosition;
			t.m_LocalRotation = old.m_LocalRotation;
			t.m_LocalScale = old.m_LocalScale;
			t.m_Parent = old.m_Parent;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform child in t.m_Children)
				child.m_Parent = t;
			if (old.m_Parent != null)
			{
				List<Transform> siblings = old.m_Parent.m_Children;
				siblings[IndexOfRef(siblings, old)] = t;
			}
			go.m_Components[IndexOfRef(go.m_Components, old)] = t;
			go.m_Transform = t;
			old.m_Children.Clear();
			old.m_Parent = null;
			old.m_Destroyed = true;
			return t;
		}

		static Component CreateInstance(Type type, GameObject go)
		{
			GameObject prev = Component.s_Constructing;
			Type prevType = Component.s_ConstructingType;
			Component.s_Constructing = go;
			Component.s_ConstructingType = type;
			try
			{
				Component c = (Component)Activator.CreateInstance(type, true);
				c.m_GameObject = go;
				return c;
			}
			catch (TargetInvocationException e)
			{
				ReportException(e.InnerException ?? e);
				return null;
			}
			catch (Exception e)
			{
				ReportException(e);
				return null;
			}
			finally
			{
				Component.s_Constructing = prev;
				Component.s_ConstructingType = prevType;
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (!Object.IsAlive(go))
				return null;
			if (type == null || type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(Transform))
					return go.m_Transform;
				return ReplaceTransform(go, type);
			}
			if (NeedsRectTransform(type))
				ReplaceTransform(go, typeof(RectTransform));
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				Type rt = required.requiredType;
				if (rt != null && rt != type && !rt.IsAbstract && GetComponent(go, rt) == null)
					AddComponent(go, rt);
			}
			Component c = CreateInstance(type, go);
			if (c == null)
				return null;
			go.m_Components.Add(c);
			Serialization.FillDefaults(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_IsAsset)
			{
				s_Behaviours.Add(mb);
				if (IsActiveInHierarchy(go))
					ActivateBehaviour(mb);
			}
			return c;
		}

		internal static Component GetComponent(GameObject go, Type type)
		{
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		internal static void CollectComponents(GameObject go, Type type, IList list, bool recursive, bool includeInactive)
		{
			if (!recursive)
			{
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						list.Add(c);
				return;
			}
			if (!includeInactive && !IsActiveInHierarchy(go))
				return;
			CollectInChildren(go, type, list, includeInactive);
		}

		static void CollectInChildren(GameObject go, Type type, IList list, bool includeInactive)
		{
			if (!includeInactive && !go.m_ActiveSelf)
				return;
			foreach (Component c in go.m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					list.Add(c);
			foreach (Transform child in go.m_Transform.m_Children)
				CollectInChildren(child.m_GameObject, type, list, includeInactive);
		}

		// active objects only
		internal static Component GetComponentInChildren(GameObject go, Type type)
		{
			if (!IsActiveInHierarchy(go))
				return null;
			return FindInChildren(go, type);
		}

		static Component FindInChildren(GameObject go, Type type)
		{
			if (!go.m_ActiveSelf)
				return null;
			Component c = GetComponent(go, type);
			if (c != null)
				return c;
			foreach (Transform child in go.m_Transform.m_Children)
			{
				c = FindInChildren(child.m_GameObject, type);
				if (c != null)
					return c;
			}
			return null;
		}

		internal static Component GetComponentInParent(GameObject go, Type type)
		{
			for (GameObject g = go; g != null; g = g.m_Transform.m_Parent != null ? g.m_Transform.m_Parent.m_GameObject : null)
			{
				if (!IsActiveInHierarchy(g))
					continue;
				Component c = GetComponent(g, type);
				if (c != null)
					return c;
			}
			return null;
		}

		internal static void CollectComponentsInParent(GameObject go, Type type, IList list, bool includeInactive)
		{
			for (GameObject g = go; g != null; g = g.m_Transform.m_Parent != null ? g.m_Transform.m_Parent.m_GameObject : null)
			{
				if (!includeInactive && !IsActiveInHierarchy(g))
					continue;
				CollectComponents(g, type, list, false, includeInactive);
			}
		}

		internal static void SendMessage(GameObject go, string methodName)
		{
			if (!IsActiveInHierarchy(go))
				return;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed)
					continue;
				MethodInfo m = FindMessage(mb.GetType(), methodName, typeof(Object), s_NoTypes);
				if (m != null)
					Call(mb, m, null);
			}
		}

		// ---------------------------------------------------------------- activation

		internal static void SetActive(GameObject go, bool value)
		{
			if (!Object.IsAlive(go) || go.m_ActiveSelf == value)
				return;
			bool was = IsActiveInHierarchy(go);
			go.m_ActiveSelf = value;
			bool now = IsActiveInHierarchy(go);
			if (was != now)
				PropagateActivation(go, now);
		}

		static void PropagateActivation(GameObject go, bool active)
		{
			if (go.m_IsAsset)
				return;
			if (active)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!IsActiveInHierarchy(go))
						return;
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
						ActivateBehaviour(mb);
				}
			}
			else
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && Receives(mb))
					{
						StopAllCoroutines(mb);
						DisableBehaviour(mb);
					}
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				GameObject cgo = child.m_GameObject;
				if (cgo.m_ActiveSelf && !cgo.m_Destroyed && child.m_Parent == go.m_Transform && IsActiveInHierarchy(go) == active)
					PropagateActivation(cgo, active);
			}
		}

		static void ActivateBehaviour(MonoBehaviour mb)
		{
			if (!Receives(mb))
				return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				CallMessage(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_EnableCalled && Receives(mb) && IsActiveInHierarchy(mb.m_GameObject))
			{
				mb.m_EnableCalled = true;
				CallMessage(mb, "OnEnable");
			}
		}

		static void DisableBehaviour(MonoBehaviour mb)
		{
			if (mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				CallMessage(mb, "OnDisable");
			}
		}

		internal static void OnBehaviourEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !Receives(mb) || !IsActiveInHierarchy(mb.m_GameObject))
				return;
			if (mb.m_Enabled)
				ActivateBehaviour(mb);
			else
				DisableBehaviour(mb);
		}

		// ---------------------------------------------------------------- hierarchy

		internal static void SetParent(Transform child, Transform parent, bool worldPositionStays)
		{
			if (child.m_Parent == parent)
				return;
			for (Transform p = parent; p != null; p = p.m_Parent)
			{
				if (p == child)
				{
					Debug.LogError("Cannot set the parent of " + child.name + ": it would become its own ancestor.");
					return;
				}
			}
			GameObject go = child.m_GameObject;
			bool was = IsActiveInHierarchy(go);
			Vector3 pos = Vector3.zero, scale = Vector3.one;
			Quaternion rot = Quaternion.identity;
			if (worldPositionStays)
			{
				pos = child.position;
				rot = child.rotation;
				scale = child.lossyScale;
			}
			bool keptOnLoad = IsKeptOnLoad(go);
			if (child.m_Parent != null)
				RemoveRef(child.m_Parent.m_Children, child);
			else
			{
				RemoveRef(s_Roots, go);
				s_DontDestroy.Remove(go);
			}
			child.m_Parent = parent;
			if (parent != null)
				parent.m_Children.Add(child);
			else if (!go.m_IsAsset)
			{
				s_Roots.Add(go);
				if (keptOnLoad)
					s_DontDestroy.Add(go);
			}
			if (worldPositionStays)
			{
				child.position = pos;
				child.rotation = rot;
				if (parent == null)
					child.m_LocalScale = scale;
				else
				{
					Vector3 ps = parent.lossyScale;
					child.m_LocalScale = new Vector3(ps.x != 0f ? scale.x / ps.x : 0f, ps.y != 0f ? scale.y / ps.y : 0f, ps.z != 0f ? scale.z / ps.z : 0f);
				}
			}
			bool now = IsActiveInHierarchy(go);
			if (was != now)
				PropagateActivation(go, now);
		}

		static GameObject RootOf(GameObject go)
		{
			Transform t = go.m_Transform;
			while (t.m_Parent != null)
				t = t.m_Parent;
			return t.m_GameObject;
		}

		static bool IsKeptOnLoad(GameObject go)
		{
			return s_DontDestroy.Contains(RootOf(go));
		}

		internal static int GetSiblingIndex(Transform t)
		{
			if (t.m_Parent != null)
				return IndexOfRef(t.m_Parent.m_Children, t);
			int i = IndexOfRef(s_Roots, t.m_GameObject);
			return i < 0 ? 0 : i;
		}

		internal static void SetSiblingIndex(Transform t, int index)
		{
			if (t.m_Parent != null)
			{
				List<Transform> list = t.m_Parent.m_Children;
				RemoveRef(list, t);
				list.Insert(index < 0 || index > list.Count ? list.Count : index, t);
			}
			else if (RemoveRef(s_Roots, t.m_GameObject))
				s_Roots.Insert(index < 0 || index > s_Roots.Count ? s_Roots.Count : index, t.m_GameObject);
		}

		// ---------------------------------------------------------------- destroy

		internal static void Destroy(Object obj)
		{
			if (!Object.IsAlive(obj) || obj.m_DestroyPending)
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			obj.m_DestroyPending = true;
			s_PendingDestroy.Add(obj);
		}

		internal static void DestroyImmediate(Object obj)
		{
			if (!Object.IsAlive(obj))
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				DestroyComponent(c);
				return;
			}
			ScriptableObject so = obj as ScriptableObject;
			if (so != null)
			{
				CallMessage(so, "OnDisable");
				CallMessage(so, "OnDestroy");
			}
			obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				StopAllCoroutines(mb);
				CancelInvokes(mb);
				if (Receives(mb))
				{
					DisableBehaviour(mb);
					if (mb.m_Awoken)
						CallMessage(mb, "OnDestroy");
				}
				RemoveRef(s_Behaviours, mb);
			}
			if (c.m_GameObject != null)
				RemoveRef(c.m_GameObject.m_Components, c);
			c.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(root, all);
			// OnDisable for what was active, then OnDestroy for all that woke
			foreach (GameObject go in all)
			{
				bool active = IsActiveInHierarchy(go);
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null || mb.m_Destroyed)
						continue;
					StopAllCoroutines(mb);
					CancelInvokes(mb);
					if (active && Receives(mb))
						DisableBehaviour(mb);
				}
			}
			foreach (GameObject go in all)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Destroyed)
					{
						StopAllCoroutines(mb);
						if (mb.m_Awoken && Receives(mb))
							CallMessage(mb, "OnDestroy");
						RemoveRef(s_Behaviours, mb);
					}
				}
			}
			Transform rt = root.m_Transform;
			if (rt.m_Parent != null)
			{
				RemoveRef(rt.m_Parent.m_Children, rt);
				rt.m_Parent = null;
			}
			foreach (GameObject go in all)
			{
				foreach (Component c in go.m_Components)
				{
					c.m_Destroyed = true;
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null)
						RemoveRef(s_Behaviours, mb);
				}
				go.m_Destroyed = true;
				RemoveRef(s_Roots, go);
				s_DontDestroy.Remove(go);
			}
		}

		static void CollectHierarchy(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
				CollectHierarchy(child.m_GameObject, list);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).m_GameObject;
			if (!Object.IsAlive(go) || go.m_IsAsset)
				return;
			s_DontDestroy.Add(RootOf(go));
		}

		// ---------------------------------------------------------------- find

		internal static Object FindObjectOfType(Type type)
		{
			List<Object> found = new List<Object>();
			Find(type, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		internal static List<Object> FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			Find(type, found, false);
			return found;
		}

		static void Find(Type type, List<Object> found, bool first)
		{
			foreach (GameObject root in s_Roots.ToArray())
			{
				if (FindIn(root, type, found, first) && first)
					return;
			}
		}

		static bool FindIn(GameObject go, Type type, List<Object> found, bool first)
		{
			if (!go.m_ActiveSelf || go.m_Destroyed)
				return false;
			if (type.IsInstanceOfType(go))
			{
				found.Add(go);
				if (first)
					return true;
			}
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					found.Add(c);
					if (first)
						return true;
				}
			}
			foreach (Transform child in go.m_Transform.m_Children)
				if (FindIn(child.m_GameObject, type, found, first) && first)
					return true;
			return false;
		}

		static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

		internal static Type FindType(string name)
		{
			Type found;
			lock (s_TypesByName)
			{
				if (s_TypesByName.TryGetValue(name, out found))
					return found;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try
					{
						types = a.GetTypes();
					}
					catch (ReflectionTypeLoadException e)
					{
						types = e.Types;
					}
					foreach (Type t in types)
					{
						if (t != null && (t.FullName == name || t.Name == name))
						{
							found = t;
							break;
						}
					}
					if (found != null)
						break;
				}
				s_TypesByName[name] = found;
				return found;
			}
		}

		// ---------------------------------------------------------------- instantiate

		internal static Object Instantiate(Object original, bool hasPose, Vector3 position, Quaternion rotation)
		{
			if (!Object.IsAlive(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			if (srcGo == null && original is Component)
				srcGo = ((Component)original).m_GameObject;
			if (srcGo == null)
				return Serialization.CloneObject(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			Transform srcT = srcGo.m_Transform;
			GameObject clone = CloneHierarchy(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			bool activeSelf = srcGo.m_ActiveSelf;
			clone.m_ActiveSelf = false;
			Serialization.CopyHierarchy(map);

			Transform t = clone.m_Transform;
			if (hasPose)
			{
				t.m_LocalPosition = position;
				t.m_LocalRotation = rotation;
			}
			else
			{
				t.m_LocalPosition = srcT.position;
				t.m_LocalRotation = srcT.rotation;
			}
			SetActive(clone, activeSelf);
			Object result;
			return map.TryGetValue(original, out result) ? result : clone;
		}

		static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			Transform t = go.m_Transform;
			if (src.m_Transform.GetType() != typeof(Transform))
				t = ReplaceTransform(go, src.m_Transform.GetType());
			map[src.m_Transform] = t;
			t.m_LocalPosition = src.m_Transform.m_LocalPosition;
			t.m_LocalRotation = src.m_Transform.m_LocalRotation;
			t.m_LocalScale = src.m_Transform.m_LocalScale;
			foreach (Component c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component copy = CreateInstance(c.GetType(), go);
				if (copy == null)
					continue;
				go.m_Components.Add(copy);
				map[c] = copy;
				MonoBehaviour mb = copy as MonoBehaviour;
				if (mb != null)
					s_Behaviours.Add(mb);
			}
			foreach (Transform child in src.m_Transform.m_Children)
			{
				if (child.m_GameObject.m_Destroyed)
					continue;
				GameObject cc = CloneHierarchy(child.m_GameObject, map);
				RemoveRef(s_Roots, cc);
				cc.m_Transform.m_Parent = t;
				t.m_Children.Add(cc.m_Transform);
			}
			return go;
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			if (!Receives(owner) || !IsActiveInHierarchy(owner.m_GameObject))
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, object value, bool hasValue)
		{
			MethodInfo m = null;
			for (Type t = owner.GetType(); t != null && m == null; t = t.BaseType)
			{
				foreach (MethodInfo candidate in t.GetMethods(kDeclared))
				{
					if (candidate.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(candidate.ReturnType))
						continue;
					int count = candidate.GetParameters().Length;
					if (count == (hasValue ? 1 : 0) || (m == null && count <= 1))
						m = candidate;
				}
			}
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator routine = Call(owner, m, args) as IEnumerator;
			if (routine == null)
				return null;
			return StartCoroutine(owner, routine, methodName);
		}

		static void Advance(Coroutine co)
		{
			if (co.m_Done)
				return;
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				ReportException(e);
				more = false;
			}
			if (co.m_Done)
				return;
			if (!more)
			{
				Finish(co, true);
				return;
			}
			object y = co.m_Routine.Current;
			co.m_Waiting = y;
			co.m_FrameYielded = Time.s_FrameCount;
			WaitForSeconds wait = y as WaitForSeconds;
			if (wait != null)
				co.m_WaitUntil = Time.s_Time + wait.m_Seconds;
			Coroutine inner = y as Coroutine;
			if (inner == null && y is IEnumerator)
			{
				inner = StartCoroutine(co.m_Owner, (IEnumerator)y, null);
				co.m_Waiting = inner;
			}
			if (inner != null && !inner.m_Done)
			{
				if (inner.m_Waiters == null)
					inner.m_Waiters = new List<Coroutine>();
				inner.m_Waiters.Add(co);
			}
		}

		static void Finish(Coroutine co, bool completed)
		{
			co.m_Done = true;
			List<Coroutine> waiters = co.m_Waiters;
			co.m_Waiters = null;
			if (waiters == null)
				return;
			foreach (Coroutine w in waiters)
			{
				if (w.m_Done || w.m_Waiting != co)
					continue;
				if (completed && Receives(w.m_Owner) && IsActiveInHierarchy(w.m_Owner.m_GameObject))
					Advance(w);
				else
					w.m_Waiting = null;
			}
		}

		internal static void StopCoroutine(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
				if (!co.m_Done && co.m_Owner == (object)owner && co.m_MethodName == methodName)
					Finish(co, false);
		}

		internal static void StopAllCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
				if (!co.m_Done && co.m_Owner == (object)owner)
					Finish(co, false);
		}

		// Resumes the coroutines whose wait is over, for the given phase.
		static void ResumeCoroutines(int phase)
		{
			Coroutine[] list = s_Coroutines.ToArray();
			foreach (Coroutine co in list)
			{
				if (co.m_Done)
					continue;
				MonoBehaviour owner = co.m_Owner;
				if (!Receives(owner) || !IsActiveInHierarchy(owner.m_GameObject))
				{
					Finish(co, false);
					continue;
				}
				if (Ready(co, phase))
					Advance(co);
			}
		}

		const int kPhaseFixed = 0, kPhaseUpdate = 1, kPhaseEndOfFrame = 2;

		static bool Ready(Coroutine co, int phase)
		{
			object y = co.m_Waiting;
			if (y is WaitForFixedUpdate)
				return phase == kPhaseFixed;
			if (y is WaitForEndOfFrame)
				return phase == kPhaseEndOfFrame;
			if (phase != kPhaseUpdate)
				return false;
			if (y is Coroutine)
				return ((Coroutine)y).m_Done;
			if (co.m_FrameYielded >= Time.s_FrameCount)
				return false;
			if (y is WaitForSeconds)
				return Time.s_Time >= co.m_WaitUntil;
			if (y is AsyncOperation)
				return ((AsyncOperation)y).isDone;
			if (y is CustomYieldInstruction)
				return !((CustomYieldInstruction)y).keepWaiting;
			return true;
		}

		static void CompactCoroutines()
		{
			s_Coroutines.RemoveAll(co => co.m_Done);
		}

		// ---------------------------------------------------------------- invoke

		internal static void Invoke(MonoBehaviour owner, string methodName, float time)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.method = methodName;
			e.time = Time.s_Time + time;
			e.frame = Time.s_FrameCount;
			s_Invokes.Add(e);
		}

		static void CancelInvokes(MonoBehaviour owner)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string methodName)
		{
			s_Invokes.RemoveAll(e => e.owner == (object)owner && e.method == methodName);
		}

		static void RunInvokes()
		{
			if (s_Invokes.Count == 0)
				return;
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (Time.s_Time < e.time || e.frame >= Time.s_FrameCount)
					continue;
				if (!s_Invokes.Remove(e))
					continue;
				if (!Object.IsAlive(e.owner))
					continue;
				MethodInfo m = FindMessage(e.owner.GetType(), e.method, typeof(Object), s_NoTypes);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				Call(e.owner, m, null);
			}
		}

		// ---------------------------------------------------------------- player loop

		static bool Updates(MonoBehaviour mb)
		{
			return mb.m_Started && mb.m_Enabled && Receives(mb) && IsActiveInHierarchy(mb.m_GameObject);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Started || !mb.m_Awoken || !mb.m_Enabled || !Receives(mb) || !IsActiveInHierarchy(mb.m_GameObject))
						continue;
					mb.m_Started = true;
					any = true;
					object r = CallMessage(mb, "Start");
					IEnumerator routine = r as IEnumerator;
					if (routine != null)
						StartCoroutine(mb, routine, "Start");
				}
				if (!any)
					break;
			}
		}

		// per type: its FixedUpdate, Update and LateUpdate (null when it has none)
		static readonly Dictionary<Type, MethodInfo[]> s_FrameMessages = new Dictionary<Type, MethodInfo[]>();
		static readonly string[] s_FrameMessageNames = { "FixedUpdate", "Update", "LateUpdate" };
		const int kFixedUpdate = 0, kUpdate = 1, kLateUpdate = 2;

		static void RunMessage(int message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!Updates(mb))
					continue;
				Type type = mb.GetType();
				MethodInfo[] methods;
				if (!s_FrameMessages.TryGetValue(type, out methods))
				{
					methods = new MethodInfo[s_FrameMessageNames.Length];
					for (int i = 0; i < methods.Length; i++)
						methods[i] = FindMessage(type, s_FrameMessageNames[i], typeof(MonoBehaviour), s_NoTypes);
					s_FrameMessages[type] = methods;
				}
				MethodInfo m = methods[message];
				if (m != null)
					Call(mb, m, null);
			}
		}

		internal static void Step(float deltaTime)
		{
			if (deltaTime < 0f)
				deltaTime = 0f;
			Time.s_FrameCount++;
			Time.s_UnscaledDeltaTime = deltaTime;
			float scaled = deltaTime * Time.s_TimeScale;
			Time.s_DeltaTime = scaled;
			Time.s_Time += scaled;

			RunStarts();

			// fixed steps of fixedDeltaTime game seconds, as many as the frame covers
			s_FixedAccumulator += scaled;
			int steps = 0;
			// At most ten fixed steps run per frame, and a frame that needs more drops the rest of
			// its backlog; Unity instead bounds catch-up through Time.maximumDeltaTime, which Step
			// does not read.
			while (s_FixedAccumulator >= Time.s_FixedDeltaTime && Time.s_FixedDeltaTime > 0f && steps < 10)
			{
				s_FixedAccumulator -= Time.s_FixedDeltaTime;
				steps++;
				Time.s_DeltaTime = Time.s_FixedDeltaTime;
				RunMessage(kFixedUpdate);
				ResumeCoroutines(kPhaseFixed);
			}
			if (steps == 10)
				s_FixedAccumulator = 0f;
			Time.s_DeltaTime = scaled;

			RunStarts();
			RunMessage(kUpdate);
			ResumeCoroutines(kPhaseUpdate);
			RunInvokes();
			RunMessage(kLateUpdate);
			Input.s_Touches.Clear();

			// end of frame
			ResumeCoroutines(kPhaseEndOfFrame);
			ProcessPendingDestroy();
			if (s_PendingScene != null)
			{
				string scene = s_PendingScene;
				s_PendingScene = null;
				LoadSceneNow(scene, true);
				ProcessPendingDestroy();
			}
			CompactCoroutines();
		}

		internal static void ProcessPendingDestroy()
		{
			for (int pass = 0; pass < 16 && s_PendingDestroy.Count > 0; pass++)
			{
				Object[] list = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in list)
				{
					o.m_DestroyPending = false;
					DestroyImmediate(o);
				}
			}
		}

		internal static void LoadSceneNow(string name, bool unload)
		{
			Action build;
			if (!s_SceneBuilders.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			if (unload)
			{
				foreach (GameObject root in s_Roots.ToArray())
					if (!s_DontDestroy.Contains(root))
						DestroyImmediate(root);
			}
			s_ActiveScene = name;
			try
			{
				build();
			}
			catch (Exception e)
			{
				ReportException(e);
			}
		}

		internal static void SendApplicationMessage(string name, bool value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!Receives(mb) || !mb.m_Awoken || !IsActiveInHierarchy(mb.m_GameObject))
					continue;
				MethodInfo m = FindMessage(mb.GetType(), name, typeof(MonoBehaviour), s_BoolType);
				if (m != null)
					Call(mb, m, new object[] { value });
			}
		}

		internal static void Reset()
		{
			foreach (GameObject root in s_Roots.ToArray())
				DestroyImmediate(root);
			s_Roots.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_PendingDestroy.Clear();
			s_DontDestroy.Clear();
			s_PendingScene = null;
			s_ActiveScene = "";
			s_ExceptionCount = 0;
			s_FixedAccumulator = 0f;
			Time.Reset();
		}
	}
}
