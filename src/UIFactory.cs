using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns copies of one UI prefab under itself on request (e.g. the "AttachedHealthBars" over the
/// characters). Each factory in the scene is listed in UIFactories under its factoryName.
/// </summary>
public class UIFactory : MonoBehaviour
{
	public static Dictionary<string, UIFactory> UIFactories = new Dictionary<string, UIFactory>();

	public string factoryName;
	public GameObject prefab;

	// A factory without a name is not listed.
	void Awake()
	{
		if (!string.IsNullOrEmpty(factoryName))
		{
			UIFactories[factoryName] = this;
		}
	}

	void OnDestroy()
	{
		UIFactory registered;
		if (!string.IsNullOrEmpty(factoryName) && UIFactories.TryGetValue(factoryName, out registered) && registered == this)
		{
			UIFactories.Remove(factoryName);
		}
	}

	/// <summary>
	/// Spawns a copy of the prefab under this factory and hands its transform to onSpawned.
	/// </summary>
	public void RequestSpawn(Action<Transform> onSpawned)
	{
		GameObject spawned = Instantiate(prefab) as GameObject;
		spawned.transform.SetParent(transform, false);
		if (onSpawned != null)
		{
			onSpawned(spawned.transform);
		}
	}
}
