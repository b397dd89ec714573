/// <summary>
/// Kinds of asset bundle that BundleLoader files its loaded bundles under. Master is 4; BundleLoader
/// walks the values below it when it dumps or counts bundles.
/// </summary>
public enum BundleType
{
	Level = 0,
	SoundPack = 1,
	Master = 4
}
