/*
 * Once the base NPCAction check succeeds, passes poisonStart and poisonEnd to the
 * MechaMothController's GetPoisonLocations and returns Success. Any other base status is returned
 * unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothGetPoisonLocations : NPCAction
	{
		public SharedVector3 poisonStart;

		public SharedVector3 poisonEnd;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).GetPoisonLocations(poisonStart, poisonEnd);
			return TaskStatus.Success;
		}
	}
}
