using UnityEngine;
using System.Collections;

/// <summary>
/// Spawns the level's segments from the loaded asset bundles (the prefab "&lt;name&gt;.prefab",
/// where name is the merged segment name) and despawns them. A spawn loads in a coroutine on the
/// current level, so the callback comes later. The level may swap the requested segment for
/// another one through Level.GetLevelSegmentOverride. A spawned segment is handed to the callback,
/// which places it, and is then initialized.
/// </summary>
public class LevelSegmentFactory
{
	public void SpawnLevelSegment(string zoneName, string levelSegmentName, OnLevelSegmentSpawned callback, int callbackIndex)
	{
		Level level = Level.Instance;
		level.StartCoroutine(DoSpawnLevelSegment(level, zoneName, levelSegmentName, callback, callbackIndex));
	}

	private IEnumerator DoSpawnLevelSegment(Level level, string zoneName, string levelSegmentName, OnLevelSegmentSpawned callback, int callbackIndex)
	{
		BundleLoader bl = new BundleLoader();
		yield return level.StartCoroutine(bl.LoadAssetFromBundles(levelSegmentName + ".prefab", 0.1f));

		LevelSegment segmentPrefab = bl.assetTransform != null ? bl.assetTransform.GetComponent<LevelSegment>() : null;
		if (segmentPrefab == null)
		{
			// Like a missing level prefab, this leaves the level waiting for the segment.
			Debug.LogError("CRITICAL ERROR: Level segment prefab was not found or has no LevelSegment: " + levelSegmentName);
			yield break;
		}

		string overrideName = level.GetLevelSegmentOverride(segmentPrefab);
		if (overrideName != null)
		{
			level.StartCoroutine(DoSpawnLevelSegment(level, zoneName, Level.GetMergedLevelSegmentName(overrideName), callback, callbackIndex));
			yield break;
		}

		LevelSegment segment = Object.Instantiate(segmentPrefab);
		// Named after the segment, so RoomName and the final-segment check read the plain name.
		segment.name = levelSegmentName;

		if (callback != null)
		{
			callback(segment, callbackIndex);
		}
		segment.Init(false);
	}

	public void DespawnLevelSegment(LevelSegment segment)
	{
		if (segment == null)
		{
			return;
		}
		segment.CleanUp();
		Object.Destroy(segment.gameObject);
	}
}
