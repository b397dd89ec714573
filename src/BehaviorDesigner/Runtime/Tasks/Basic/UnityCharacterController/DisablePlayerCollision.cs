/*
 * Turns off triggerEnabled on every TriggerState found under the NPC, then returns Success.
 */
namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Disables player collision on this bot, preventing the player from hitting it.")]
	[TaskCategory("NPCController")]
	public class DisablePlayerCollision : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			// GetComponentsInChildren includes the NPC's own object, but by default skips inactive
			// children, so their triggers stay enabled.
			TriggerState[] triggerStates = npcController.GetComponentsInChildren<TriggerState>();
			foreach (TriggerState triggerState in triggerStates)
			{
				triggerState.triggerEnabled = false;
			}

			return TaskStatus.Success;
		}
	}
}
