/*
 * Action that fires the weapon in a slot and decides how long to keep reporting Running. OnStart
 * fires once, only if the weapon has ammo and is ready, and records the outcome in weaponFired.
 * OnUpdate fails if that first shot did not happen. Otherwise it succeeds at once when
 * successAlways is set, or keeps firing each tick while ammo remains if expendAllAmmo is set. With
 * waitForFiringComplete it stays Running while the weapon state is at or before FIRING.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Fires weapon in specified slot.")]
	public class Fire : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running until weapon is ready to Fire again")]
		public SharedBool successAlways;
		
		[Tooltip("Should expend all ammo before returning Success")]
		public SharedBool expendAllAmmo;
		
		[Tooltip("Slot of weapon")]
		public SharedInt slot;

		[Tooltip("Should wait for firing to complete")]
		public SharedBool waitForFiringComplete;
		
		/// <summary>
		/// Reset on every OnStart, so each run of the task makes its own first-shot attempt.
		/// </summary>
		protected bool weaponFired = false;
		
		public override void OnStart ()
		{
			base.OnStart ();
			if(npcController.WeaponHasAmmo(slot.Value) && npcController.IsWeaponReadyToFire(slot.Value)){
				npcController.FireWeapon(slot.Value);
				weaponFired = true;
			}
			else{
				weaponFired = false;
			}
		}
		
		public override TaskStatus OnUpdate ()
		{
			TaskStatus baseStatus = base.OnUpdate();
			if(baseStatus != TaskStatus.Success){
				return baseStatus;
			}
			
			if(!weaponFired){
				return TaskStatus.Failure;
			}
			if(successAlways.Value){
				return TaskStatus.Success;
			}
			// Calls FireWeapon on every tick while ammo remains, with no readiness check, and
			// succeeds once ammo runs out.
			if(expendAllAmmo.Value){
				if(npcController.WeaponHasAmmo(slot.Value)){
					npcController.FireWeapon(slot.Value);
					return TaskStatus.Running;
				}
			}
			if(waitForFiringComplete.Value){
				if(slot.Value < npcController.weaponSlots.Length && npcController.weaponSlots != null && npcController.weaponSlots[slot.Value] != null){
					// Relies on enum order: every WeaponState declared at or before FIRING counts
					// as still firing.
					if(npcController.weaponSlots[slot.Value].CurrentState <= WeaponBase.WeaponState.FIRING){
						return TaskStatus.Running;
					}
				}
			}

			return TaskStatus.Success;
		}
	}
}
