/// <summary>
/// Flying scout bot. AdvancedScoutController adds the mine it carries.
/// </summary>
public class ScoutController : NPCController
{
	protected virtual bool IsAdvancedScout
	{
		get
		{
			return false;
		}
	}
}
