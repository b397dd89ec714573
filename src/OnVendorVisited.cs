/// <summary>
/// Callback receiving one vendor ID string and returning nothing.
/// </summary>
public delegate void OnVendorVisited(string vendorID);
