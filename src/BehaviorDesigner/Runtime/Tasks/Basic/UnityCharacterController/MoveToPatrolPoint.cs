/*
 * Starts the controller's patrol movement with the configured threshold, speed, facing, slowdown,
 * delay and fallback settings. It then returns Running while the controller stays in PATROL.
 * Leaving PATROL counts as success and re-arms the request for a later tick. When the origin
 * fallback is off and the controller has no patrol point, the task fails at once.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Moves the NPC forward with speed multiplier.")]
	public class MoveToPatrolPoint : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running")]
		public SharedBool successAlways;
		[Tooltip("Fudge factor to determine when close enough to patrol point")]
		public SharedFloat distanceThreshold;
		[Tooltip("The speed multiplier")]
		public SharedFloat speedMult;
		[Tooltip("Should face the current target patrol point")]
		public SharedBool facePatrolPoints;
		[Tooltip("Should the bot slow point at the patrol point")]
		public SharedBool slowDownAtPoint = true;
		[Tooltip("Delay upon reaching current target patrol point before moving to next patrol point")]
		public SharedFloat nextPointDelay;
		[Tooltip("Should this bot patrol back to it's origin if it has no patrol points or it fails somehow")]
		public SharedBool patrolToOriginOnFailure = true;

		protected bool patrolStarted;

		private MoveToPatrolPoint()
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
			// If the controller is already patrolling when the task starts, the request is not
			// sent again, so an ongoing patrol is not restarted.
			patrolStarted = (npcController.MovementState == NPCController.NPCMovementState.PATROL);
			base.OnStart();
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superStatus = base.OnUpdate();
			if (superStatus != TaskStatus.Success)
			{
				return superStatus;
			}

			// With the fallback enabled, a missing patrol point does not fail here; the request is
			// still sent and the controller is left to handle it.
			if (!patrolToOriginOnFailure.Value && !npcController.HasPatrolPoint)
			{
				return TaskStatus.Failure;
			}

			if (!patrolStarted)
			{
				patrolStarted = true;
				npcController.MoveToPatrolPoint(distanceThreshold.Value, 
					speedMult.Value, 
					facePatrolPoints.Value, 
					slowDownAtPoint.Value, 
					nextPointDelay.Value,
					patrolToOriginOnFailure.Value);
			}

			bool failedToPatrol = false;
			if (npcController.MovementState != NPCController.NPCMovementState.PATROL){
				patrolStarted = false;
				failedToPatrol = true;
			}

			// successAlways still starts the patrol on this tick; it only replaces the Running
			// result.
			if (successAlways.Value)
			{
				return TaskStatus.Success;
			}
			return (failedToPatrol ? TaskStatus.Success : TaskStatus.Running);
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
