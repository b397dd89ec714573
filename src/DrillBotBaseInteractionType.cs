/// <summary>
/// What a drill bot base does with its drill bot: launch it or catch it.
/// </summary>
public enum DrillBotBaseInteractionType
{
	Launch,
	Catch,
}
