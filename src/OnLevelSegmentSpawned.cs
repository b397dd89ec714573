/// <summary>
/// Called by LevelSegmentFactory with the spawned segment and the index the spawn was requested
/// with.
/// </summary>
public delegate void OnLevelSegmentSpawned(LevelSegment segment, int index);
