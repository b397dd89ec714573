/// <summary>
/// Callback receiving product, transaction and receipt strings, a JSONObject reply and an error
/// flag.
/// </summary>
public delegate void OnInAppPurchaseConfirmed(string productId, string transactionId, string receipt, JSONObject reply, bool isError);
