/// <summary>
/// How a level is played. CAMPAIGN is 0; ENDLESS_DASHER is the timed mode that checkpoints add
/// time to.
/// </summary>
public enum GameMode
{
	CAMPAIGN = 0,
	ENDLESS_DASHER = 1
}
