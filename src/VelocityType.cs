/// <summary>
/// Which part of an NPC's screen-space velocity CheckVelocity compares: signed components or
/// magnitudes.
/// </summary>
public enum VelocityType
{
	Magnitude,
	Horizontal,
	HorizontalMagnitude,
	Vertical,
	VerticalMagnitude,
}
