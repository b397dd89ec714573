using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a prefab into its level segment from the spawn pool of its PoolGroup and keeps the
/// spawned objects in gameObjectList until they are removed. Its level segment activates it on
/// Init and cleans it up on CleanUp. Spawned objects are placed under the factory's parent, so
/// they belong to the same level segment.
/// </summary>
public class GameObjectFactory : MonoBehaviour
{
	public delegate void OnGameObjectSpawned(Transform spawned);

	public Transform prefab;
	/// <summary>
	/// Activate keeps one object per location. Without locations one object is kept at the
	/// factory's own placement.
	/// </summary>
	public NavPoint[] spawnLocations = new NavPoint[0];
	/// <summary>
	/// A disabled factory spawns nothing on Activate.
	/// </summary>
	public bool isDisabled = false;

	[HideInInspector]
	public LevelSegment owningLevelSegment;

	[HideInInspector]
	public List<Transform> gameObjectList = new List<Transform>();

	public virtual FactoryPoolGroup PoolGroup
	{
		get { return FactoryPoolGroup.Default; }
	}

	public PrefabSpawnPool SpawnPool
	{
		get { return PrefabSpawnPool.GetSpawnPool(PoolGroup.ToString()); }
	}

	public static Transform SpawnGameObject(Transform prefab, FactoryPoolGroup poolGroup)
	{
		return PrefabSpawnPool.GetSpawnPool(poolGroup.ToString()).Spawn(prefab);
	}

	public static void DespawnGameObject(Transform spawned, FactoryPoolGroup poolGroup)
	{
		PrefabSpawnPool.DespawnFromPool(poolGroup.ToString(), spawned);
	}

	/// <summary>
	/// Spawns until gameObjectList holds one object per spawn location; objects removed since the
	/// last call are replaced.
	/// </summary>
	public virtual void Activate()
	{
		if (isDisabled || prefab == null)
		{
			return;
		}

		int wanted = spawnLocations.Length > 0 ? spawnLocations.Length : 1;
		for (int i = gameObjectList.Count; i < wanted; i++)
		{
			NavPoint spawnPoint = spawnLocations.Length > 0 ? spawnLocations[i] : null;
			Transform at = spawnPoint != null ? spawnPoint.transform : transform;
			Transform spawned = SpawnPool.Spawn(prefab, at.position, at.rotation);
			HandleGameObjectSpawned(spawned, spawnPoint);
		}
	}

	/// <summary>
	/// Spawns one object at the factory's placement and hands it to callback.
	/// </summary>
	public void RequestSpawn(OnGameObjectSpawned callback)
	{
		if (prefab == null)
		{
			return;
		}

		Transform spawned = SpawnPool.Spawn(prefab, transform.position, transform.rotation);
		HandleGameObjectSpawned(spawned, null);
		if (callback != null)
		{
			callback(spawned);
		}
	}

	public virtual void HandleGameObjectSpawned(Transform spawned, NavPoint spawnPoint)
	{
		spawned.SetParent(transform.parent, true);
		if (!gameObjectList.Contains(spawned))
		{
			gameObjectList.Add(spawned);
		}
	}

	public virtual void HandleGameObjectRemoved(Transform gObjTrans)
	{
		gameObjectList.Remove(gObjTrans);
	}

	/// <summary>
	/// Takes an object off the factory. The object itself is left to its owner: a dead one plays
	/// out its death, and a destroyed one is already going.
	/// </summary>
	public void RemoveGameObject(Transform gObjTrans, bool destroyed)
	{
		HandleGameObjectRemoved(gObjTrans);
	}

	/// <summary>
	/// Every object still on the factory is removed and handed back to the pool.
	/// </summary>
	public virtual void CleanUp()
	{
		List<Transform> spawned = new List<Transform>(gameObjectList);
		for (int i = 0; i < spawned.Count; i++)
		{
			HandleGameObjectRemoved(spawned[i]);
			if (spawned[i] != null)
			{
				DespawnGameObject(spawned[i], PoolGroup);
			}
		}
		gameObjectList.Clear();
	}
}
