/// <summary>
/// Direction a doorway leads out of its level segment. LevelEndless picks the next segment's
/// name list by it.
/// </summary>
public enum DoorDirection
{
	RIGHT,
	LEFT,
	UP,
	DOWN
}
