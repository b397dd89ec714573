/*
 * Holds per-direction transform arrays for three door kinds and returns one array chosen by type
 * and direction.
 */
using UnityEngine;

/// <summary>
/// Serializable so the four arrays are saved and edited as nested fields on DoorSet.
/// </summary>
[System.Serializable]
public class DirectionDoorSet
{
	public Transform[] right;

	public Transform[] left;

	public Transform[] up;

	public Transform[] down;
}

public class DoorSet : MonoBehaviour
{
	public DirectionDoorSet doorsOpen;

	public DirectionDoorSet doorsClosed;

	public DirectionDoorSet doorsCheckpoint;

	public Transform[] GetDoorArray(DoorType type, DoorDirection direction)
	{
		DirectionDoorSet directionDoorSet;
        // Any type value not listed falls to the open set, because default shares the OPEN case;
        // for example, an out-of-range type with UP returns doorsOpen.up.
        switch (type)
        {
            default:
            case DoorType.OPEN:
                {
                    directionDoorSet = doorsOpen;
                    break;
                }
            case DoorType.CLOSED:
                {
                    directionDoorSet = doorsClosed;
                    break;
                }
            case DoorType.CHECKPOINT:
                {
                    directionDoorSet = doorsCheckpoint;
                    break;
                }
        }
        // Likewise, any direction value not listed returns the right array, and the result may be
        // null if that array was never assigned.
        switch (direction)
        {
            default:
            case DoorDirection.RIGHT:
                {
                    return directionDoorSet.right;
                }
            case DoorDirection.LEFT:
                {
                    return directionDoorSet.left;
                }
            case DoorDirection.UP:
                {
                    return directionDoorSet.up;
                }
            case DoorDirection.DOWN:
                {
                    return directionDoorSet.down;
                }
        }
    }
}
