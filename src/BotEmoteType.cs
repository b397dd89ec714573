/// <summary>
/// The emote a bot's floating icon shows (BotEmotes); None shows nothing.
/// </summary>
public enum BotEmoteType
{
	None,
	Aggro,
	Warmup,
	FireComplete,
	FiringVulnerable,
	FiringDanger,
	Stunned,
}
