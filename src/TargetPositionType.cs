/// <summary>
/// Which point of the target DistanceAlongWeaponVector measures to.
/// </summary>
public enum TargetPositionType
{
	TargetCenter,
	TargetRoot,
}
