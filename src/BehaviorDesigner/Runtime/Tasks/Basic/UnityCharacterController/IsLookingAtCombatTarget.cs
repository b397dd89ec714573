/*
 * Condition that mirrors the NPC's IsLookingAtCombatTarget property as Success or Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if looking at combat target")]
	[TaskCategory("NPCController")]
	public class IsLookingAtCombatTarget : NPCConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isLooking = npcController.IsLookingAtCombatTarget;
			return (isLooking) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
