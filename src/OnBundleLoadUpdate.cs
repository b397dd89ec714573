/// <summary>
/// Callback receiving a single float progress value; it returns nothing.
/// </summary>
public delegate void OnBundleLoadUpdate(float progress);
