/// <summary>
/// Kind of a doorway between level segments, and of the door piece DoorSet provides for it.
/// Level treats every type other than CLOSED as a way through.
/// </summary>
public enum DoorType
{
	OPEN,
	CLOSED,
	CHECKPOINT
}
