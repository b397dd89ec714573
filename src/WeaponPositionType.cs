/// <summary>
/// Where DistanceAlongWeaponVector measures from: the owner's root, the owner's center or the
/// weapon's root.
/// </summary>
public enum WeaponPositionType
{
	OwnerRoot,
	OwnerCenter,
	WeaponRoot,
}
