/// <summary>
/// What sets off a pet ability: nothing, a tap, the player's health running low, or its cooldown
/// running out.
/// </summary>
public enum PetAbilityTrigger
{
	None,
	Tap,
	OnPlayerLowHealth,
	OnCooldown,
}
