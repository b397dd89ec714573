// Replacement for the Behavior Designer runtime (called members only): the behavior tree component.
namespace BehaviorDesigner.Runtime
{
	public class BehaviorTree : Behavior
	{
	}
}
