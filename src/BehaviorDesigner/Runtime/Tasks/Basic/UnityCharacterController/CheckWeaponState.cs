/*
 * Checks whether the weapon in a given slot is in the chosen state, or not in it when
 * invertedCheck is set. A missing weapon always gives Failure.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
    [TaskDescription("Returns Success if weapon in specified slot is in the specified state.")]
    [TaskCategory("NPCController")]
    public class CheckWeaponState : NPCConditional
    {
        [Tooltip("Slot of weapon")]
		public SharedInt slot;
        public SharedBool invertedCheck = (SharedBool)false;
        public WeaponBase.WeaponState state = WeaponBase.WeaponState.IDLE;

        /// <summary>
        /// Makes sure slot exists, with its default value, before OnUpdate reads slot.Value.
        /// </summary>
        public CheckWeaponState()
		{
			if (slot == null)
			{
				slot = new SharedInt();
			}
		}

        public override TaskStatus OnUpdate()
        {
            if (base.OnUpdate() == TaskStatus.Failure)
            {
                return TaskStatus.Failure;
            }

            // A slot past the end of weaponSlots, or an empty slot, falls through to Failure
            // whatever invertedCheck says.
            if (slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots != null && npcController.weaponSlots[slot.Value] != null)
            {
                // Inverted: Success when the weapon is in any state other than state. Normal:
                // Success only when the state matches.
                if (invertedCheck.Value)
                {
                    return npcController.weaponSlots[slot.Value].CurrentState != state ? TaskStatus.Success : TaskStatus.Failure;
                }
                else
                {
                    return npcController.weaponSlots[slot.Value].CurrentState != state ? TaskStatus.Failure : TaskStatus.Success;
                }
            }

            return TaskStatus.Failure;
        }
    }
}
