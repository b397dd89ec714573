/*
 * Clears the NPC's combat target once the base check passes, then returns Success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Clears current Combat Target. Returns Success.")]
	public class ClearCombatTarget : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			npcController.ClearCombatTarget();

			return TaskStatus.Success;
		}
	}
}
