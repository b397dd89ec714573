/*
 * Action that asks the NPC's spawn point for a position, adds an offset and stores the result. It
 * fails when the NPC has no spawn point.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
    [TaskDescription("Gets the current spawn point.")]
	public class GetSpawnPoint : NPCAction
	{
		public SharedVector3 spawnPoint;
		public SharedVector3 offsetAmount;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			if(npcController.spawnPoint == null){
				return TaskStatus.Failure;
			}
			
			if(npcController.spawnPoint != null){
				// AcquireNewTargetPosition is called on every tick, so repeated runs ask the spawn
				// point again each time. Example: a result of (4,0,2) plus an offset of (0,1,0)
				// stores (4,1,2).
				spawnPoint.Value = npcController.spawnPoint.AcquireNewTargetPosition() + offsetAmount.Value;
			} else {
				spawnPoint.Value = npcController.transform.position + offsetAmount.Value;
			}
			
			return TaskStatus.Success;

		}
	}
	
}
