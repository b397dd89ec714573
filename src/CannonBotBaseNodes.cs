using System;

/// <summary>
/// One leg of a cannon bot's route: it is launched from the base at start and caught by the base
/// at end.
/// </summary>
[Serializable]
public class CannonBotBaseNodes
{
	public NavPoint start;
	public NavPoint end;
}
