/*
 * Condition that mirrors the NPC's IsFacingCombatTarget property as Success or Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if facing target")]
	[TaskCategory("NPCController")]
	public class IsFacingCombatTarget : NPCConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isLooking = npcController.IsFacingCombatTarget;
			return (isLooking) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
