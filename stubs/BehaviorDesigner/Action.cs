// Replacement for the Behavior Designer runtime (called members only): the base of action tasks.
namespace BehaviorDesigner.Runtime.Tasks
{
	public abstract class Action : Task
	{
	}
}
