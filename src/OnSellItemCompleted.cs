/// <summary>
/// Callback receiving an item ID, a count and a JSONObject reply.
/// </summary>
public delegate void OnSellItemCompleted(int itemId, int count, JSONObject reply);
