using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A named pool of prefab instances (e.g. "AudioSources", "SoundCues", "EntityFx"). A pool is a
/// scene object created on first use and gone with its scene. Spawn reuses an inactive instance of
/// the prefab when there is one and makes a new one otherwise; Despawn deactivates an instance and
/// puts it back under the pool for reuse.
/// </summary>
public class PrefabSpawnPool : MonoBehaviour
{
	public delegate void OnPoolSizeAdjusted(PrefabSpawnPool pool, List<Transform> spawned);

	protected static Dictionary<string, PrefabSpawnPool> pools = new Dictionary<string, PrefabSpawnPool>();

	public string poolName;

	protected Dictionary<Transform, List<Transform>> freeInstances = new Dictionary<Transform, List<Transform>>();
	protected Dictionary<Transform, Transform> prefabOfInstance = new Dictionary<Transform, Transform>();
	protected Dictionary<Transform, int> poolSizes = new Dictionary<Transform, int>();

	public static PrefabSpawnPool GetSpawnPool(string name)
	{
		PrefabSpawnPool pool = GetSpawnPoolIfExists(name);
		if (pool == null)
		{
			GameObject poolGO = new GameObject(name);
			pool = poolGO.AddComponent<PrefabSpawnPool>();
			pool.poolName = name;
			pools[name] = pool;
		}
		return pool;
	}

	// Never creates a pool, for callers that run while the scene is being torn down.
	public static PrefabSpawnPool GetSpawnPoolIfExists(string name)
	{
		PrefabSpawnPool pool;
		if (pools.TryGetValue(name, out pool) && pool != null)
		{
			return pool;
		}
		return null;
	}

	// Without that pool the instance is simply destroyed.
	public static void DespawnFromPool(string name, Transform instance)
	{
		PrefabSpawnPool pool = GetSpawnPoolIfExists(name);
		if (pool != null)
		{
			pool.Despawn(instance);
		}
		else if (instance != null)
		{
			Destroy(instance.gameObject);
		}
	}

	void OnDestroy()
	{
		PrefabSpawnPool pool;
		if (poolName != null && pools.TryGetValue(poolName, out pool) && pool == this)
		{
			pools.Remove(poolName);
		}
	}

	public Transform Spawn(Transform prefab)
	{
		return Spawn(prefab, prefab.position, prefab.rotation);
	}

	public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
	{
		if (prefab == null)
		{
			return null;
		}

		Transform instance = null;
		List<Transform> free = GetFreeList(prefab);
		while (instance == null && free.Count > 0)
		{
			// Instances destroyed by their owners while spawned come back as null; skip them.
			instance = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
		}
		if (instance == null)
		{
			instance = CreateInstance(prefab);
		}

		instance.position = position;
		instance.rotation = rotation;
		instance.gameObject.SetActive(true);
		return instance;
	}

	// The instance is placed under parent with the prefab's local position and rotation.
	public Transform SpawnWithParent(Transform prefab, Transform parent)
	{
		Transform instance = Spawn(prefab, Vector3.zero, Quaternion.identity);
		if (instance != null)
		{
			instance.SetParent(parent, false);
			instance.localPosition = prefab.localPosition;
			instance.localRotation = prefab.localRotation;
		}
		return instance;
	}

	// An instance this pool did not make is destroyed.
	public void Despawn(Transform instance)
	{
		if (instance == null)
		{
			return;
		}

		Transform prefab;
		if (!prefabOfInstance.TryGetValue(instance, out prefab))
		{
			Destroy(instance.gameObject);
			return;
		}

		instance.gameObject.SetActive(false);
		instance.SetParent(transform, true);
		List<Transform> free = GetFreeList(prefab);
		if (!free.Contains(instance))
		{
			free.Add(instance);
		}
	}

	/// <summary>
	/// Changes how many instances of prefab the pool keeps by delta. With preload, instances are
	/// made at once up to that count (inactive), and onAdjusted gets the new ones. Inactive
	/// instances above the count are destroyed.
	/// </summary>
	public void AdjustPoolSize(Transform prefab, int delta, OnPoolSizeAdjusted onAdjusted, bool preload)
	{
		if (prefab == null)
		{
			return;
		}

		int size;
		poolSizes.TryGetValue(prefab, out size);
		size = Mathf.Max(0, size + delta);
		poolSizes[prefab] = size;

		List<Transform> free = GetFreeList(prefab);
		free.RemoveAll(t => t == null);
		List<Transform> spawned = new List<Transform>();
		if (preload)
		{
			while (CountInstances(prefab) < size)
			{
				Transform instance = CreateInstance(prefab);
				instance.gameObject.SetActive(false);
				free.Add(instance);
				spawned.Add(instance);
			}
		}
		while (free.Count > 0 && CountInstances(prefab) > size)
		{
			Transform surplus = free[free.Count - 1];
			free.RemoveAt(free.Count - 1);
			prefabOfInstance.Remove(surplus);
			Destroy(surplus.gameObject);
		}

		if (onAdjusted != null && spawned.Count > 0)
		{
			onAdjusted(this, spawned);
		}
	}

	// For the prefabs of VfxManager effects, which BufVFX pools per buf.
	public void AdjustVfxManagerPoolSize(Transform prefab, int delta, bool preload)
	{
		AdjustPoolSize(prefab, delta, null, preload);
	}

	protected List<Transform> GetFreeList(Transform prefab)
	{
		List<Transform> free;
		if (!freeInstances.TryGetValue(prefab, out free))
		{
			free = new List<Transform>();
			freeInstances[prefab] = free;
		}
		return free;
	}

	protected Transform CreateInstance(Transform prefab)
	{
		Transform instance = Instantiate(prefab);
		instance.SetParent(transform, true);
		prefabOfInstance[instance] = prefab;
		return instance;
	}

	// Instances destroyed by others no longer count.
	protected int CountInstances(Transform prefab)
	{
		int count = 0;
		foreach (KeyValuePair<Transform, Transform> kvp in prefabOfInstance)
		{
			if (kvp.Key != null && kvp.Value == prefab)
			{
				count++;
			}
		}
		return count;
	}
}
