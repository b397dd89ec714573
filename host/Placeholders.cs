using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	// Blank placeholders for what a scene or a prefab would hold: the inspector references of a
	// component (public or [SerializeField] fields of a GameObject or Component type left empty and
	// shown in the inspector)
	// get a blank child carrying that component, as an asset under an asset and as a scene object
	// under a scene object; its empty sprite fields a blank sprite, one per field. No art, no
	// layout.
	public static class Placeholders
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// References the code sets at run time (ShowMap makes the map): left empty.
		static readonly HashSet<string> RunTime = new HashSet<string> { "MenuMapUI.mapObject" };

		// Fills the empty references of every project component on the object, and of the
		// components put on the children it makes, down to the given depth.
		public static void Fill(GameObject go, bool asset, int depth = 2)
		{
			foreach (MonoBehaviour mb in go.transform.GetComponents<MonoBehaviour>()) {
				Fill(mb, asset, depth);
			}
		}

		public static void Fill(Component owner, bool asset, int depth = 2)
		{
			if (depth <= 0 || owner == null) {
				return;
			}
			for (Type t = owner.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Fields)) {
					if (f.IsStatic || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(HideInInspector), false)) {
						continue;
					}
					// a Graphic field holds an Image
					Type ft = f.FieldType == typeof(Graphic) ? typeof(Image) : f.FieldType;
					if (ft == typeof(Sprite)) {
						// a sprite field holds a blank sprite of its own
						if ((f.GetValue(owner) as Sprite) == null) {
							f.SetValue(owner, Resources.Load<Sprite>("Placeholders/" + t.Name + "." + f.Name));
						}
						continue;
					}
					if (!(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || ft.IsAbstract || RunTime.Contains(t.Name + "." + f.Name)) {
						continue;
					}
					// a prefab's menu is one of the scene's (Scenes.Ui), not a blank part of it: a
					// window's would be destroyed with the window, and a menu's OnDestroy empties the
					// whole menu stack
					if (asset && typeof(MenuUIBase).IsAssignableFrom(ft)) {
						continue;
					}
					UnityEngine.Object current = f.GetValue(owner) as UnityEngine.Object;
					if (current != null) {
						continue;
					}
					GameObject child = asset ? EngineHost.CreateAsset(f.Name) : new GameObject(f.Name);
					child.transform.SetParent(owner.transform, false);
					if (ft == typeof(GameObject)) {
						f.SetValue(owner, child);
						continue;
					}
					Component c = ft == typeof(Transform) ? child.transform : (Generic("GetComponent", child, ft) ?? Add(child, ft));
					f.SetValue(owner, c);
					if (c is ListItemBase) {
						// a row has its background image, as the list's rows do
						child.AddComponent<Image>();
					}
					Label(c as InputField, asset);
					Fill(c, asset, depth - 1);
				}
			}
		}

		// An input field shows what was typed in a Text child.
		public static void Label(InputField field, bool asset)
		{
			if (field != null && field.textComponent == null) {
				field.textComponent = Child<Text>(field, "Text", asset);
			}
		}

		// A blank child carrying the component: an asset under an asset, a scene object under a
		// scene object.
		public static T Child<T>(Component parent, string name, bool asset) where T : Component
		{
			GameObject go = asset ? EngineHost.CreateAsset(name) : new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		// GameObject.AddComponent of a type known only at run time.
		public static Component Add(GameObject go, Type t)
		{
			return Generic("AddComponent", go, t);
		}

		static Component Generic(string method, GameObject go, Type t)
		{
			Component c = (Component)typeof(GameObject).GetMethod(method, Type.EmptyTypes).MakeGenericMethod(t).Invoke(go, null);
			return c != null ? c : null;
		}

		// A Resources prefab placeholder carrying the component, its references filled.
		public static T Prefab<T>(string path) where T : Component
		{
			T prefab = Resources.Load<T>(path);
			Fill(prefab.gameObject, true);
			return prefab;
		}
	}
}
