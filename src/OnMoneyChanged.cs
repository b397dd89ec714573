/// <summary>
/// Callback receiving two integers, newValue and delta, and returning nothing.
/// </summary>
public delegate void OnMoneyChanged(int newValue, int delta);
