/// <summary>
/// Callback receiving an AccountManager.LevelDifficulty value as its only argument.
/// </summary>
public delegate void OnDifficultyChanged(AccountManager.LevelDifficulty diff);
