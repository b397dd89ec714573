/// <summary>
/// A bot spawned by a BotFactory has died (BotFactory.onDied).
/// </summary>
public delegate void OnBotDied();
