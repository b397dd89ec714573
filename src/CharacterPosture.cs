/// <summary>
/// Posture of a character, as StatCharacterJaltaria and the animator's Posture and TargetPosture
/// parameters know it (cast to int). BLOCKING, BLOCKED, SLAMMED and WEAKENED are counted by
/// stats; ANY matches every posture. Indexes StatCharacterJaltaria.postureTransitionImmediate, so
/// the order must not change.
/// </summary>
public enum CharacterPosture
{
	ANY,
	NON_COM,
	COMBAT,
	TURNING_LEFT,
	TURNING_RIGHT,
	STUNNED,
	BLOCKING,
	BLOCKED,
	SLAMMED,
	WEAKENED,
	FIRE_BUILD_UP,
	FIRING,
	FIRE_EXIT,
	INTERRUPTED,
}
