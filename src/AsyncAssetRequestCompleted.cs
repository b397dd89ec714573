/// <summary>
/// Callback type that receives an AsyncAssetRequest and returns nothing.
/// </summary>
public delegate void AsyncAssetRequestCompleted(AsyncAssetRequest request);
