/*
 * Sends one move-to-point request toward a shared point, optionally flipping the NPC to face it
 * first, then returns Running while the controller stays in APPROACH. When updateTargetPoint is
 * set, later ticks push the point's current value into the controller, so a changing target is
 * followed. Any state other than APPROACH ends the task with success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Moves the NPC forward with speed multiplier, towards a point.")]
	[TaskCategory("NPCController")]
	public class MoveToPoint : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running")]
		public SharedBool successAlways;

		[Tooltip("The point that should be moved to")]
		public SharedVector3 point;

		[Tooltip("Fudge factor to determine when close enough to combat target")]
		public SharedFloat distanceThreshold;

		[Tooltip("The speed multiplier")]
		public SharedFloat speedMult;

		[Tooltip("Should face the point")]
		public SharedBool facePoint;

		[Tooltip("Should slow down at the point")]
		public SharedBool slowDownAtPoint = true;

		[Tooltip("Should snap to the target point when it has been reached.")]
		public SharedBool snapToPoint = false;

		[Tooltip("Should stop on collision")]
		public SharedBool stopOnCollision = true;

		[Tooltip("Should update target point")]
		public SharedBool updateTargetPoint = false;

		/// <summary>
		/// Cleared only in OnStart; unlike MoveToCombatTarget, leaving APPROACH does not clear it,
		/// so each run of the task sends one request.
		/// </summary>
		protected bool moveToPointStarted;

		private MoveToPoint()
		{
			if (distanceThreshold == null)
			{
				distanceThreshold = new SharedFloat();
				distanceThreshold.Value = 0.2f;
			}

			if (speedMult == null)
			{
				speedMult = new SharedFloat();
				speedMult.Value = 1;
			}
		}

		public override void OnStart()
		{
			moveToPointStarted = false;
			base.OnStart();
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superStatus = base.OnUpdate();
			if (superStatus != TaskStatus.Success)
			{
				return superStatus;
			}

			if (!moveToPointStarted)
			{
				moveToPointStarted = true;
				// An immediate flip toward the point happens only when facing is requested and the
				// controller has popRotations set; facing is also passed on in the move request.
				if (facePoint.Value && npcController.popRotations)
				{
					npcController.FlipTowardsPoint(point.Value);
				}
				npcController.MoveToPoint(point.Value, distanceThreshold.Value, speedMult.Value, facePoint.Value, slowDownAtPoint.Value, snapToPoint.Value, stopOnCollision.Value);
			}
			else if (updateTargetPoint.Value)
			{
				npcController.CurrentMoveToPoint = point.Value;
			}
			bool failedToMoveToPoint = false;
			if (npcController.MovementState != NPCController.NPCMovementState.APPROACH)
			{
				failedToMoveToPoint = true;
			}

			return (successAlways.Value || failedToMoveToPoint ? TaskStatus.Success : TaskStatus.Running);
		}


		public override void OnReset()
		{
			if (speedMult != null)
			{
				speedMult.Value = 1;
			}
		}
	}
}
