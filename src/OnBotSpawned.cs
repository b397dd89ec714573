/// <summary>
/// A BotFactory has spawned and set up a bot (BotFactory.onSpawned).
/// </summary>
public delegate void OnBotSpawned(NPCController bot);
