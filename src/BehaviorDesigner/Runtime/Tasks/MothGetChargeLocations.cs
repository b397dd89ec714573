/*
 * Once the base NPCAction check succeeds, passes the two charge start/end pairs, the fly-off
 * location and the intermediate location to the MechaMothController's GetChargeLocations in one
 * call. It then returns Success; any other base status passes through unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetChargeLocations : NPCAction
	{
		public SharedVector3 chargeStart1;

		public SharedVector3 chargeEnd1;

		public SharedVector3 chargeStart2;

		public SharedVector3 chargeEnd2;

		public SharedVector3 flyOffLocation;

		public SharedVector3 intermediateLocation;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetChargeLocations(chargeStart1, chargeEnd1, chargeStart2, chargeEnd2, flyOffLocation, intermediateLocation);
			return TaskStatus.Success;
		}
	}
}
