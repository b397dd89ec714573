/// <summary>
/// Kinds of sound pack; one pack of each kind is active at a time. None means a cue plays its own
/// sounds.
/// </summary>
public enum SoundPackTypes
{
	None = 0,
}
