/*
 * Despawns the NPC through its controller once the base check passes, then returns Success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Despawns this bot.")]
	public class Despawn : NPCAction
	{
		public int phase;

		public override TaskStatus OnUpdate()
		{
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
            {
                return status;
            }

			npcController.Despawn();

			return TaskStatus.Success;
		}
	}
}
