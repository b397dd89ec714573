/// <summary>
/// Side an entity fights for. GameManager keeps the entities of each team.
/// </summary>
public enum Team
{
	PLAYER = 0,
	BOT,
}
