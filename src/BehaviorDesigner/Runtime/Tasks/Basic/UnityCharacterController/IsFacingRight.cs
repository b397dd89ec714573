/*
 * Condition that mirrors the NPC's IsFacingRight property as Success or Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if facing right")]
	public class IsFacingRight : NPCConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool isFacingRight = npcController.IsFacingRight;
			return (isFacingRight) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
