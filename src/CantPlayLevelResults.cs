/// <summary>
/// Names for the codes LevelMeta.CheckLevelAvailability returns (LevelMeta.AvailabilityCode).
/// CAN_PLAY is Available. HAS_PLAYED is NotReplayable, the code given for a level that cannot be
/// replayed and has been played.
/// </summary>
public enum CantPlayLevelResults
{
	CAN_PLAY = (int)LevelMeta.AvailabilityCode.Available,
	HAS_PLAYED = (int)LevelMeta.AvailabilityCode.NotReplayable
}
