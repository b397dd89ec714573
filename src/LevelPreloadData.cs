using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Carried by a level's optional "&lt;prefab&gt;_Preload" bundle prefab. Level spawns count
/// instances of each prefab into its pool group while the loading screen is up, then hands them
/// back, so the pools are filled before play.
/// </summary>
public class LevelPreloadData : MonoBehaviour
{
	[System.Serializable]
	public class FactoryPreloadData
	{
		public Transform prefab;
		public int count;
		public FactoryPoolGroup poolGroup;
	}

	public List<FactoryPreloadData> factoryPreloadList = new List<FactoryPreloadData>();
}
