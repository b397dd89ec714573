/// <summary>
/// Called once a level has spawned its first segments, finished its preload and placed the
/// player at the start.
/// </summary>
public delegate void OnLevelInitialized(Level level);
