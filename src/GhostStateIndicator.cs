/// <summary>
/// The state marker shown on a ghost (a replayed player).
/// </summary>
public class GhostStateIndicator : GameStateIndicator
{
}
