/// <summary>
/// Names for the codes LevelMeta.CheckLevelAvailability returns (LevelMeta.AvailabilityCode).
/// CAN_PLAY is Available. HAS_PLAYED is NotReplayable, the code given for a level the player has
/// already played to the end of its stock.
/// </summary>
public enum CantPlayLevelResults
{
	CAN_PLAY = (int)LevelMeta.AvailabilityCode.Available,
	HAS_PLAYED = (int)LevelMeta.AvailabilityCode.NotReplayable
}
