/*
 * Once the base NPCAction check succeeds, calls SpawnMiniMoth on the MechaMothController and
 * returns Success. Any other base status is returned unchanged.
 */
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	[TaskCategory("NPCController/MechaMoth")]
	public class MothSpawnMiniMoth : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			(npcController as MechaMothController).SpawnMiniMoth();
			return TaskStatus.Success;
		}
	}
}
