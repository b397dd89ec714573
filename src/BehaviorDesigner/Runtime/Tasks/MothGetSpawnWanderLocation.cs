/*
 * Once the base NPCAction check succeeds, hands moveToLocation to the MechaMothController's
 * GetWanderLocation, despite the spawn-wander class name, and returns Success. Any other base
 * status is returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetSpawnWanderLocation : NPCAction
	{
		public SharedVector3 moveToLocation;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetWanderLocation(moveToLocation);
			return TaskStatus.Success;
		}
	}
}
