/*
 * Once the base NPCAction check succeeds, passes moveToLocation and aimToLocation to the
 * MechaMothController's GetProjectileLocations and returns Success. Any other base status is
 * returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetProjectileLocations : NPCAction
	{
		public SharedVector3 moveToLocation;

		public SharedVector3 aimToLocation;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetProjectileLocations(moveToLocation, aimToLocation);
			return TaskStatus.Success;
		}
	}
}
