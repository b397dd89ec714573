/*
 * Once the base NPCAction check succeeds, hands idleLocation to the MechaMothController's
 * GetIdleLocation and returns Success. Any other base status is returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetIdleLocation : NPCAction
	{
		public SharedVector3 idleLocation;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetIdleLocation(idleLocation);
			return TaskStatus.Success;
		}
	}
}
