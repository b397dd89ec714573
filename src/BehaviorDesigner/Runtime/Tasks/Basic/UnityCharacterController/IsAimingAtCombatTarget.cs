/*
 * Condition that checks whether the NPC, or the weapon in a given slot, aims at the combat target
 * within a cone. OnStart turns the cone angle into a cosine for the NPC-level check.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if directly aiming at combat target")]
	[TaskCategory("NPCController")]
	public class IsAimingAtCombatTarget : NPCConditional
	{
		[Tooltip("Aim cone in degrees")]
		public SharedFloat aimCone;
		/// <summary>
		/// Cosine of the half-angle, e.g. 30 degrees gives about 0.866 and 0 gives 1. It is
		/// computed only in OnStart, so cone changes show up after a restart.
		/// </summary>
		protected float aimConeDot = 0;

		[Tooltip("The weapon slot to check the aim for. -1 indicates to check the bot directly.")]
		public SharedInt weaponSlot = -1;

		public override void OnStart ()
		{
			base.OnStart ();
			aimConeDot = (aimCone == null) ? 1.0f : Mathf.Cos(Mathf.Deg2Rad * aimCone.Value);
		}

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isAiming = false;
			// A valid slot holding a weapon gets the raw degree value. Any other slot, including
			// the default -1, uses the NPC check with the precomputed cosine.
			if(weaponSlot.Value >= 0 && weaponSlot.Value < npcController.weaponSlots.Length && npcController.weaponSlots[weaponSlot.Value] != null){
				isAiming = npcController.weaponSlots[weaponSlot.Value].IsAimingAtCombatTarget(aimCone.Value);
			}
			else {
				isAiming = npcController.IsAimingAtCombatTarget(aimConeDot);
			}

            return (isAiming) ? TaskStatus.Success : TaskStatus.Failure;
        }
	}
	
}
