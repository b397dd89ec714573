/*
 * Condition that asks the NPC whether it is at its patrol point within threshold. The threshold is
 * a plain float, not a shared variable.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if NPC is at a patrol point.")]
	public class IsAtPatrolPoint : NPCConditional
	{
		public float threshold = 0.5f;
		
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool atPatrolPoint = npcController.IsAtPatrolPoint(threshold);
			return (atPatrolPoint) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
