/// <summary>
/// A ButtonBase (or ButtonToggle) was clicked.
/// </summary>
public delegate void OnButtonBaseEvent(ButtonBase button);
