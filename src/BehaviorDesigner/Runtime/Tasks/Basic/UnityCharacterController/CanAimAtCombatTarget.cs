/*
 * Succeeds when the weapon in the chosen slot reports that it can aim at the combat target.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Returns Success if the weapon can aim at the combat target")]
	public class CanAimAtCombatTarget : NPCConditional
	{
		[Tooltip("The weapon slot to check the aim for.")]
		public SharedInt weaponSlot = (SharedInt)0;

		public override TaskStatus OnUpdate()
		{
			if(base.OnUpdate() == TaskStatus.Failure)
			{
				return TaskStatus.Failure;
			}

			bool canAimAtCombatTarget = false;
			// A negative slot, a slot past the end of weaponSlots, or an empty slot leaves this
			// false, so the task returns Failure.
			if(weaponSlot.Value >= 0 &&
				weaponSlot.Value < npcController.weaponSlots.Length &&
				npcController.weaponSlots[weaponSlot.Value] != null)
			{
				canAimAtCombatTarget = npcController.weaponSlots[weaponSlot.Value].CanAimAtCombatTarget();
			}

			if (!canAimAtCombatTarget)
			{
				return TaskStatus.Failure;
			}

			return TaskStatus.Success;
		}
	}
}
