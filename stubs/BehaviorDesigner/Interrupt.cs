// Replacement for the Behavior Designer runtime (called members only): the interrupt task.
namespace BehaviorDesigner.Runtime.Tasks
{
	/// <summary>
	/// Stands for the branch it guards: it keeps running until DoInterrupt, then ends with the
	/// status given there.
	/// </summary>
	public class Interrupt : Task
	{
		private TaskStatus interruptStatus = TaskStatus.Inactive;

		public void DoInterrupt(TaskStatus status)
		{
			interruptStatus = status;
		}

		public override void OnStart()
		{
			interruptStatus = TaskStatus.Inactive;
		}

		public override TaskStatus OnUpdate()
		{
			return interruptStatus == TaskStatus.Inactive ? TaskStatus.Running : interruptStatus;
		}
	}
}
