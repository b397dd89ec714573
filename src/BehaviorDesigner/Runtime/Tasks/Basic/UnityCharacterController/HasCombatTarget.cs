/*
 * Condition that succeeds when the NPC's HasCombatTarget property is true and fails otherwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if NPC has a target.")]
	public class HasCombatTarget : NPCConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool hasTarget = npcController.HasCombatTarget;
			return (hasTarget) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
