// Replacement for the Behavior Designer runtime (called members only): the base of conditional tasks.
namespace BehaviorDesigner.Runtime.Tasks
{
	public abstract class Conditional : Task
	{
	}
}
