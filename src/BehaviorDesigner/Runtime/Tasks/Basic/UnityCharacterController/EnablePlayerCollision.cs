/*
 * Action that sets triggerEnabled on each TriggerState found on the NPC and its children, then
 * succeeds. Any non-success status from the base check is passed through unchanged.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Enables player collision on this bot, allowing the player to hit it.")]
	public class EnablePlayerCollision : NPCAction
	{
		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			var t = npcController.GetComponentsInChildren<TriggerState>();
			foreach(var t2 in t){
				t2.triggerEnabled = true;
			}
			return TaskStatus.Success;
		}
	}
}
