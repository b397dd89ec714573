using UnityEngine;

/// <summary>
/// Base of the play screen's HUD parts. On Start it asks the game's mode manager to report the
/// player's spawns (at once when the player already exists) to OnPlayerSpawned.
/// </summary>
public class HUDElement : MonoBehaviour
{
	protected virtual void Start()
	{
		if (GameManager.Instance != null)
		{
			GameManager.Instance.AddPlayerSpawnedCallback(OnPlayerSpawned);
		}
	}

	protected virtual void OnPlayerSpawned(PlayerController player)
	{
	}
}
