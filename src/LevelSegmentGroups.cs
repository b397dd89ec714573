/// <summary>
/// Bit mask of the endless level's segment name groups (levelSegmentGroup1Names ...
/// levelSegmentGroup8Names). 0 means no group.
/// </summary>
[System.Flags]
public enum LevelSegmentGroups
{
	Group1 = 1 << 0,
	Group2 = 1 << 1,
	Group3 = 1 << 2,
	Group4 = 1 << 3,
	Group5 = 1 << 4,
	Group6 = 1 << 5,
	Group7 = 1 << 6,
	Group8 = 1 << 7
}
