/// <summary>
/// Callback receiving an item ID, a usedGameMoney flag and a JSONObject reply.
/// </summary>
public delegate void OnPurchaseCompleted(int itemId, bool usedGameMoney, JSONObject reply);
