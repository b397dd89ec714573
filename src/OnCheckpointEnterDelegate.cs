using UnityEngine;

/// <summary>
/// Raised by a Checkpoint the player enters: the checkpoint's GameObject and the mission time it
/// adds.
/// </summary>
public delegate void OnCheckpointEnterDelegate(GameObject gameObj, float timeGain);
