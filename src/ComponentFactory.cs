/*
 * Creates components of subclasses of BaseClassType from type-name strings. Registration stores,
 * per class name, a delegate that adds that component and a flag saying whether it is needed when
 * fetching stats. AddComponent looks both up to build the component or return null.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComponentFactory<BaseClassType> where BaseClassType : Component
{
	protected delegate BaseClassType AddComponentDelegate(GameObject gameObject);
	protected delegate bool ValidateComponentDelegate(GameObject gameObject);

	protected Dictionary<string, AddComponentDelegate> delegateDictionary = new Dictionary<string, AddComponentDelegate>();
	protected Dictionary<string, bool> neededForStatsDictionary = new Dictionary<string, bool>();

	/// <summary>
	/// Keyed by the short class name, so types sharing a name share one entry; managed becomes the
	/// needed-for-stats flag.
	/// </summary>
	public void RegisterComponentType<FinalClassType>(bool managed = true) where FinalClassType : BaseClassType
	{
		RegisterComponentType(typeof(FinalClassType).Name,
							  delegate(GameObject gameObject) { return gameObject.AddComponent<FinalClassType>(); },
							  managed);
	}

	public bool ValidateComponentTypeRegistered(string typeName)
	{
		if (delegateDictionary.ContainsKey(typeName) == false)
		{
			Debug.LogError("Component type \"" + typeName + "\" is not registered in the \"" + typeof(BaseClassType).Name + "\" component factory!");
			return false;
		}

		return true;
	}

	public bool ValidateComponentTypeRegistered(System.Type type)
	{
		return ValidateComponentTypeRegistered(type.Name);
	}

	protected void RegisterComponentType(string typeName, AddComponentDelegate typeDelegate, bool neededForStats)
	{
		// The first registration for a name wins, and later ones are ignored.
		if (!delegateDictionary.ContainsKey(typeName))
		{
			delegateDictionary[typeName] = typeDelegate;
			neededForStatsDictionary[typeName] = neededForStats;
		}
	}

	public BaseClassType AddComponent(string typeName, GameObject gameObject, bool fetchingStats = false)
	{
		if (gameObject == null)
		{
			return null;
		}

		// When fetchingStats is true, a type registered as not needed returns null with no error.
		if (neededForStatsDictionary.ContainsKey(typeName))
		{
			if ((fetchingStats == true) &&
				(neededForStatsDictionary[typeName] == false))
			{
				return null;
			}
		}

		if (delegateDictionary.ContainsKey(typeName))
		{
			return delegateDictionary[typeName](gameObject);
		}

		// Reached only for names that were never registered.
		Debug.LogError("Failed to create component of type \"" + typeName + "\" to for game object \"" + gameObject.name + "\"!", gameObject);

		return null;
	}
}
