/// <summary>
/// Independent sources of time dilation. TimeScaleManager multiplies the scales of all groups that
/// are set.
/// </summary>
public enum TimeScaleGroup
{
	Default,
	GamePlay,
	Buf,
	JetpackSuper,
	JetpackHit,
	PayToRevive,
	Facebook
}
