/*
 * Condition that reads the current state of the weapon in a slot. FIRING always counts as firing.
 * CHARGE_UP and EXITING_FIRE count only when their flags are set.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if weapon in specified slot is currently firing.")]
	public class IsWeaponFiring : NPCConditional
	{
        /// <summary>
        /// These fields have no initializers, so each new instance starts with slot 0 and both
        /// flags true through the shared types' implicit conversions.
        /// </summary>
        public IsWeaponFiring()
        {
            if(slot == null)
                slot = 0;
            if(includeChargeUpState == null)
                includeChargeUpState = true;
            if(includeExitingFireState == null)
                includeExitingFireState = true;
        }
		[Tooltip("Slot of weapon")]
		public SharedInt slot;
		public SharedBool includeChargeUpState;
		public SharedBool includeExitingFireState;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool isFiring = false;
			if(slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots != null && npcController.weaponSlots[slot.Value] != null){
				// Example: with both flags false, only FIRING succeeds. A weapon in CHARGE_UP then
				// fails.
				isFiring = npcController.weaponSlots[slot.Value].CurrentState == WeaponBase.WeaponState.FIRING || 
				               (includeChargeUpState.Value && npcController.weaponSlots[slot.Value].CurrentState == WeaponBase.WeaponState.CHARGE_UP) || 
				               (includeExitingFireState.Value && npcController.weaponSlots[slot.Value].CurrentState == WeaponBase.WeaponState.EXITING_FIRE);
			}

            return (isFiring) ? TaskStatus.Success : TaskStatus.Failure;
        }
		
	}

}
