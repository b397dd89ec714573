/*
 * Condition that succeeds when the NPC's CombatTargetOnLeft property is true. It only reads that
 * property.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if NPC has a target that is on the left.")]
	public class IsAimingLeft : NPCConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool onLeft = npcController.CombatTargetOnLeft;
			return (onLeft) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
