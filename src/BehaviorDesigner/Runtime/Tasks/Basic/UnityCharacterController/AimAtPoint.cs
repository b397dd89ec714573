/*
 * Turns the NPC toward a given world point each update and returns Success once it is aimed within
 * the cone, or at once when successAlways is set. The cone angle is turned into a cosine in
 * OnStart.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Rotates the NPC to aim at a point.")]
	[TaskCategory("NPCController")]
	public class AimAtPoint : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running until point is aimed at")]
		public SharedBool successAlways;
		[Tooltip("The point to aim at")]
		public SharedVector3 point;
		[Tooltip("Rotation speed multiplier")]
		public SharedFloat rotationSpeedMult = (SharedFloat)1.0f;
		[Tooltip("Aim cone in degrees")]
		public SharedFloat aimCone = (SharedFloat)15.0f;

		protected float aimConeDot;

		public override void OnStart()
		{
			base.OnStart();
			// With the default 15 degrees this is cos(15°) ≈ 0.966; a null aimCone gives 1.0.
			aimConeDot = aimCone == null ? 1.0f : Mathf.Cos(Mathf.Deg2Rad * aimCone.Value);
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus status = base.OnUpdate();
			if (status != TaskStatus.Success)
			{
				return status;
			}

			// The same point value drives both the turn and the aim check below.
			npcController.RotateTowardPoint(point.Value, rotationSpeedMult.Value);

			if (successAlways.Value || npcController.IsAimingAtPoint(point.Value, aimConeDot))
			{
				return TaskStatus.Success;
			}

			return TaskStatus.Running;
		}
	}
}
