/// <summary>
/// A tier button was touched; tier is the 0-based tier it stands for.
/// </summary>
public delegate void OnSelectedTierChanged(int tier);
