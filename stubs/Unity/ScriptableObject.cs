// Stand-in for the Unity engine API (UnityEngine.ScriptableObject).
using System;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			Type type = Engine.FindType(className);
			if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
			{
				Debug.LogWarning("Instance of " + className + " couldn't be created because there is no script with that name.");
				return null;
			}
			return CreateInstance(type);
		}

		internal static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Serialization.FillDefaults(so);
			Engine.SendScriptableObjectMessage(so, "Awake");
			Engine.SendScriptableObjectMessage(so, "OnEnable");
			return so;
		}
	}
}
