// Stand-in for the Unity engine API (the serializer behind Object.Instantiate and the field defaults of loaded objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	// Script classes follow the serializer's rules: public or [SerializeField] fields of serializable
	// types are copied (Object references remapped into the copy, arrays/lists/[Serializable] classes
	// copied deeply); other fields keep what the clone's constructor gave them. Engine stand-in classes
	// (this assembly) copy all their fields.
	internal static class Serialization
	{
		const BindingFlags kDeclared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		/// <summary>
		/// Unity's serializer stops at a depth of 10 nested levels; this stub stops at 7.
		/// </summary>
		const int kMaxDepth = 7;

		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);
		}

		static bool IsStandIn(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		// fields to copy for an object of this type
		static FieldInfo[] FieldsOf(Type type)
		{
			lock (s_Fields)
			{
				FieldInfo[] fields;
				if (s_Fields.TryGetValue(type, out fields))
					return fields;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				{
					bool standIn = IsStandIn(t);
					foreach (FieldInfo f in t.GetFields(kDeclared))
					{
						if (f.IsLiteral || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
							continue;
						if (standIn || IsSerialized(f))
							list.Add(f);
					}
				}
				fields = list.ToArray();
				s_Fields[type] = fields;
				return fields;
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsNotSerialized)
				return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
				return false;
			return IsSerializableType(f.FieldType, true);
		}

		static bool IsSerializableType(Type t, bool allowContainer)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return allowContainer && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return allowContainer && IsSerializableType(t.GetGenericArguments()[0], false);
			if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
				return false;
			// the engine's own value types and classes; the outside libraries' follow the rule below
			if (IsStandIn(t) && t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace.StartsWith("TMPro")))
				return true;
			if (t.Namespace != null && t.Namespace.StartsWith("System"))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		// ---------------------------------------------------------------- clone

		internal static void CopyHierarchy(Dictionary<Object, Object> map)
		{
			List<KeyValuePair<Object, Object>> pairs = new List<KeyValuePair<Object, Object>>(map);
			foreach (KeyValuePair<Object, Object> pair in pairs)
			{
				ISerializationCallbackReceiver receiver = pair.Key as ISerializationCallbackReceiver;
				if (receiver != null)
					CallBack(receiver, true);
			}
			foreach (KeyValuePair<Object, Object> pair in pairs)
			{
				if (pair.Key is GameObject)
					continue;
				CopyFields(pair.Key, pair.Value, map, 0);
				Behaviour b = pair.Key as Behaviour;
				if (b != null)
					((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
			}
			foreach (KeyValuePair<Object, Object> pair in pairs)
			{
				ISerializationCallbackReceiver receiver = pair.Value as ISerializationCallbackReceiver;
				if (receiver != null)
					CallBack(receiver, false);
			}
		}

		static void CallBack(ISerializationCallbackReceiver receiver, bool before)
		{
			try
			{
				if (before)
					receiver.OnBeforeSerialize();
				else
					receiver.OnAfterDeserialize();
			}
			catch (Exception e)
			{
				Engine.ReportException(e);
			}
		}

		// A copy of an object that is not a GameObject or Component (ScriptableObject, asset).
		internal static Object CloneObject(Object original)
		{
			Object copy;
			try
			{
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
			}
			catch (Exception)
			{
				copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			map[original] = copy;
			ISerializationCallbackReceiver receiver = original as ISerializationCallbackReceiver;
			if (receiver != null)
				CallBack(receiver, true);
			CopyFields(original, copy, map, 0);
			copy.name = original.name + "(Clone)";
			receiver = copy as ISerializationCallbackReceiver;
			if (receiver != null)
				CallBack(receiver, false);
			return copy;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in FieldsOf(src.GetType()))
			{
				object value = f.GetValue(src);
				f.SetValue(dst, CloneValue(value, map, depth));
			}
		}

		static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return null;
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsValueType || value is string)
				return value;
			if (depth >= kMaxDepth)
				return value;
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
					return value;
				if (typeof(Delegate).IsAssignableFrom(t.GetElementType()))
					return Array.CreateInstance(t.GetElementType(), 0);
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t, list.Count);
				if (typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
					return copy;
				foreach (object item in list)
					copy.Add(CloneValue(item, map, depth + 1));
				return copy;
			}
			if (value is Delegate)
				return null;
			object instance;
			try
			{
				instance = Activator.CreateInstance(t, true);
			}
			catch (Exception)
			{
				return value;
			}
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}

		// ---------------------------------------------------------------- defaults

		// What the serializer leaves in a loaded script's fields: no null string, array, list or
		// [Serializable] class in a serialized field.
		internal static void FillDefaults(object target)
		{
			if (IsStandIn(target.GetType()))
				return;
			Fill(target, 0);
		}

		static void Fill(object target, int depth)
		{
			foreach (FieldInfo f in FieldsOf(target.GetType()))
			{
				if (IsStandIn(f.DeclaringType) || f.FieldType.IsValueType)
					continue;
				object value = f.GetValue(target);
				if (value != null)
				{
					if (value is IList)
						FillElements((IList)value, depth);
					else if (depth < kMaxDepth && !(value is Object) && !(value is string))
						Fill(value, depth + 1);
					continue;
				}
				object made = MakeDefault(f.FieldType, depth);
				if (made != null)
					f.SetValue(target, made);
			}
		}

		// nor a null element in a serialized array or list (new T[1] loads as one default T)
		static void FillElements(IList items, int depth)
		{
			Type t = items.GetType();
			Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
			if (element.IsValueType || depth >= kMaxDepth)
				return;
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i] == null)
					items[i] = MakeDefault(element, depth + 1);
				else if (!(items[i] is Object) && !(items[i] is string))
					Fill(items[i], depth + 1);
			}
		}

		static object MakeDefault(Type t, int depth)
		{
			if (t == typeof(string))
				return "";
			if (typeof(Object).IsAssignableFrom(t))
				return null;
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(t);
			if (depth >= kMaxDepth || t.IsAbstract || t.IsInterface)
				return null;
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;
			object instance;
			try
			{
				instance = Activator.CreateInstance(t, true);
			}
			catch (Exception)
			{
				return null;
			}
			if (!IsStandIn(t))
				Fill(instance, depth + 1);
			return instance;
		}
	}
}
