/// <summary>
/// Callback receiving one integer item ID, itemID, and returning nothing.
/// </summary>
public delegate void OnItemMarkedSeen(int itemID);
