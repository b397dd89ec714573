/*
 * Action that copies the NPC's CurrentPatrolPoint into a shared vector and succeeds. It fails only
 * when the base check fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
    [TaskDescription("Gets the current patrol point.")]
	public class GetPatrolPoint : NPCAction
	{
		public SharedVector3 patrolPoint;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			patrolPoint.Value = npcController.CurrentPatrolPoint;
			return TaskStatus.Success;

		}
	}
	
}
