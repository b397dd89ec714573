/*
 * Each update, once the base NPCAction check succeeds, calls AimProjectileWeapon on the
 * MechaMothController with aimToLocation. It then returns Running, so the task never finishes by
 * itself.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothAimProjectileWeapon : NPCAction
	{
		public SharedVector3 aimToLocation;

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).AimProjectileWeapon(aimToLocation);
			return TaskStatus.Running;
		}
	}
}
