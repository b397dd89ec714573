/// <summary>
/// Callback that takes no arguments and returns nothing.
/// </summary>
public delegate void PurchaseCancelCallback();
