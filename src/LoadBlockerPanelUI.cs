/*
 * Starts hidden and turns itself on when LevelLoader raises OnStartLoad, unsubscribing in
 * OnDestroy.
 */
using UnityEngine;

public class LoadBlockerPanelUI : MonoBehaviour
{
	void Start()
	{
		gameObject.SetActive(false);
		LevelLoader.OnStartLoad += OnStartLoad;
	}

	void OnDestroy()
	{
		LevelLoader.OnStartLoad -= OnStartLoad;
	}

	void OnStartLoad()
	{
		gameObject.SetActive(true);
	}
}
