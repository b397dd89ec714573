/*
 * Action that sets or clears a weapon slot's cooldown, then succeeds. It fails if the slot index
 * is not below the slot count or the slot is empty.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Forces the cooldown of a weapon to a specified duration. 0 clears cooldown.  -1 forces base cooldown.")]
	public class ForceWeaponCooldown : NPCAction
	{
		[Tooltip("Slot of weapon")]
		public SharedInt slot;
	
		[Tooltip("Duration of the cooldown")]
		public SharedFloat duration;
		
		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots != null && npcController.weaponSlots[slot.Value] != null){
				// Cancelling needs both a duration of zero or less and the weapon already in
				// COOLDOWN. Otherwise the duration goes to ForceCooldown, including 0 or -1 when
				// the weapon is in another state.
				if(duration.Value <= 0 && npcController.weaponSlots[slot.Value].CurrentState == WeaponBase.WeaponState.COOLDOWN){
					npcController.weaponSlots[slot.Value].CancelCooldown();
				} else {
					npcController.weaponSlots[slot.Value].ForceCooldown(duration.Value);
				}

				return TaskStatus.Success;
			}

			return TaskStatus.Failure;

		}
	}
	
}
