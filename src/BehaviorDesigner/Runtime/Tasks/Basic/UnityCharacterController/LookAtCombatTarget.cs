/*
 * Turns the NPC toward its combat target each tick at a speed multiplier, succeeding once the
 * target is within vision, or at once when successAlways is set.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Rotates the NPC toward the current Combat Target.")]
	[TaskCategory("NPCController")]
	public class LookAtCombatTarget : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running until Combat Target is visible")]
		public SharedBool successAlways;
		[Tooltip("Rotation speed multiplier")]
		public SharedFloat rotationSpeedMult;

		/// <summary>
		/// rotationSpeedMult has no initializer, so here it defaults to a multiplier of 1.
		/// </summary>
		private LookAtCombatTarget()
		{
			if (rotationSpeedMult == null)
			{
				rotationSpeedMult = new SharedFloat();
				rotationSpeedMult.Value = 1;
			}
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}

			// Rotation happens before the vision check, so a Running result still turns the NPC a
			// step.
			npcController.RotateTowardCombatTarget(rotationSpeedMult.Value);

			if (successAlways.Value || npcController.IsCombatTargetWithinVision)
			{
				return TaskStatus.Success;
			}
			else
			{
				return TaskStatus.Running;
			}

		}

		public override void OnReset()
		{
			if (rotationSpeedMult != null)
			{
				rotationSpeedMult.Value = 1;
			}
		}
	}
}
