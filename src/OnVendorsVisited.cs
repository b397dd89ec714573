/// <summary>
/// Callback with no arguments; unlike OnVendorVisited, it passes no vendor ID.
/// </summary>
public delegate void OnVendorsVisited();
