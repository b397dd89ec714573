/// <summary>
/// Named attachment points on a character's model. Stored by name.
/// </summary>
public enum Socket
{
	None = 0,
	CENTER,
	HAND_L,
	HAND_R,
	TARGET,
	CUSTOM2,
}
