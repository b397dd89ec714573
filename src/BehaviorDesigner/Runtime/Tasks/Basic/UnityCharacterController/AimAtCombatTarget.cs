/*
 * Turns the NPC toward its current combat target each update and reports Success once it is aimed
 * within a cone, or at once if successAlways is set. OnStart turns the cone angle into a cosine
 * that OnUpdate passes to the controller's aim check.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Rotates the NPC to aim at the current Combat Target.")]
	[TaskCategory("NPCController")]
	public class AimAtCombatTarget : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running until Combat Target is aimed at")]
		public SharedBool successAlways;
		[Tooltip("Rotation speed multiplier")]
		public SharedFloat rotationSpeedMult;
		[Tooltip("Aim cone in degrees")]
		public SharedFloat aimCone;

		/// <summary>
		/// Cosine of the aim cone angle, computed once in OnStart and reused every update.
		/// </summary>
		protected float aimConeDot;

		public override void OnStart()
		{
			base.OnStart();
			// Example: an aimCone of 15 degrees gives cos(15°) ≈ 0.966; with no aimCone this is
			// 1.0, the cosine of a zero-degree cone.
			aimConeDot = aimCone == null ? 1.0f : Mathf.Cos(Mathf.Deg2Rad * aimCone.Value);
		}

		public override TaskStatus OnUpdate()
		{
			// Any status other than Success from the base class is passed through unchanged, so no
			// rotation happens that frame.
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			npcController.RotateTowardCombatTarget(rotationSpeedMult.Value);

			if (successAlways.Value || npcController.IsAimingAtCombatTarget(aimConeDot))
			{
				return TaskStatus.Success;
			}

			return TaskStatus.Running;
		}

		public override void OnReset()
		{
			if (rotationSpeedMult != null)
			{
				rotationSpeedMult.Value = 1.0f;
			}
		}

		/// <summary>
		/// Makes sure rotationSpeedMult exists with a multiplier of 1.
		/// </summary>
		private AimAtCombatTarget()
		{
			if (rotationSpeedMult == null)
			{
				rotationSpeedMult = new SharedFloat();
				rotationSpeedMult.Value = 1.0f;
			}
		}
	}
}
