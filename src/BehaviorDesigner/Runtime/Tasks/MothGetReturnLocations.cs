/*
 * Once the base NPCAction check succeeds, passes the three return-location shared vectors to the
 * MechaMothController's GetReturnLocations in one call and returns Success. Any other base status
 * is returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetReturnLocations : NPCAction
	{
		public SharedVector3 returnLocation1;

		public SharedVector3 returnLocation2;

		public SharedVector3 returnLocation3;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetReturnLocations(returnLocation1, returnLocation2, returnLocation3);
			return TaskStatus.Success;
		}
	}
}
