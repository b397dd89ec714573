// Replacement for the Behavior Designer runtime (called members only): the status a task reports.
namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus
	{
		Inactive,
		Failure,
		Success,
		Running
	}
}
