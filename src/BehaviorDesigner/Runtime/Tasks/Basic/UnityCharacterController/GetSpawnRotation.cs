/*
 * Action that copies the spawn point's TargetRotation into a shared quaternion. It fails when the
 * NPC has no spawn point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
    [TaskDescription("Gets the current spawn rotation.")]
	public class GetSpawnRotation : NPCAction
	{
		public SharedQuaternion spawnRotation;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			if(npcController.spawnPoint == null){
				return TaskStatus.Failure;
			}
			
			spawnRotation.Value = npcController.spawnPoint.TargetRotation;
			return TaskStatus.Success;

		}
	}
	
}
