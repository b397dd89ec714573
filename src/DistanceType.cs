/// <summary>
/// How DistanceFromCombatTarget measures the distance: in the world, or on screen (whole, only
/// across, only up and down).
/// </summary>
public enum DistanceType
{
	WorldSpace,
	ScreenSpace,
	ScreenSpaceHorizontal,
	ScreenSpaceVertical,
}
