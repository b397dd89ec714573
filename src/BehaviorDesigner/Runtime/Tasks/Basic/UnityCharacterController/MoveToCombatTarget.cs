/*
 * Sends one move-to-point request toward the combat target's center, then on each tick while the
 * controller stays in APPROACH updates the destination to the target's current center. Leaving
 * APPROACH counts as the move being over: the task succeeds and re-arms, so a later tick sends a
 * new request. With no combat target the task fails.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Moves the NPC forward with speed multiplier, towards their combat target.")]
	public class MoveToCombatTarget : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running")]
		public SharedBool successAlways;
		[Tooltip("Fudge factor to determine when close enough to combat target")]
		public SharedFloat distanceThreshold;
		[Tooltip("The speed multiplier")]
		public SharedFloat speedMult;
		[Tooltip("Should face the current combat target")]
		public SharedBool faceCombatTarget;
		[Tooltip("Should wait to face the current combat target before finishing")]
		public SharedBool waitForFacing;

		[Tooltip("Should the movement stop when the npc collides with something")]
		public SharedBool stopOnCollision = false;

		/// <summary>
		/// Makes sure the request is sent once per approach; it is cleared on start and whenever
		/// the controller leaves APPROACH.
		/// </summary>
		protected bool moveToPointStarted = false;

		private MoveToCombatTarget()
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
			// Cleared on each start so every run of the task sends a fresh request.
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
			if (npcController.CombatTarget == null)
			{
				return TaskStatus.Failure;
			}

			if (!moveToPointStarted)
			{
				moveToPointStarted = true;
				var data = new NPCController.MoveToPointData();
				data.point = npcController.CombatTarget.Center;
				data.distanceThreshold = distanceThreshold.Value;
				data.speedMult = speedMult.Value;
				data.facePoint = faceCombatTarget.Value;
				data.waitForFacing = waitForFacing.Value;
				data.stopOnCollision = stopOnCollision.Value;
				npcController.MoveToPoint(data);
			}
			bool failedToMoveToPoint = false;
			if (npcController.MovementState == NPCController.NPCMovementState.APPROACH)
			{
				npcController.CurrentMoveToPoint = npcController.CombatTarget.Center;
			}
			else
			{
				moveToPointStarted = false;
				failedToMoveToPoint = true;
			}

			// Success comes either from successAlways or from the controller no longer
			// approaching, whatever the reason it stopped.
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
