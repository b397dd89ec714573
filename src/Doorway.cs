using UnityEngine;

/// <summary>
/// An exit of a level segment. The next segment is placed at locationMarker (position and
/// rotation), and the door piece for the exit is spawned there.
/// </summary>
[System.Serializable]
public class Doorway
{
	public Transform locationMarker;
	public DoorType type = DoorType.OPEN;
	public DoorDirection doorDirection = DoorDirection.RIGHT;
}
