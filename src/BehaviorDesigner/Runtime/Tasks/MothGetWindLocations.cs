/*
 * Once the base NPCAction check succeeds, passes moveToLocation, aimToLocation and the
 * physicsVolume shared GameObject to the MechaMothController's GetWindLocations and returns
 * Success. Any other base status is returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetWindLocations : NPCAction
	{
		public SharedVector3 moveToLocation;

		public SharedVector3 aimToLocation;

		public SharedGameObject physicsVolume;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetWindLocations(moveToLocation, aimToLocation, physicsVolume);
			return TaskStatus.Success;
		}
	}
}
