/*
 * Computes a launch velocity toward a target point and then, like a plain jump, waits for the NPC
 * to become airborne and land, with a time limit as a fallback. Targets at or under the minimum
 * distance are skipped with immediate success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Makes an NPC Jump to a target.")]
	public class JumpToTarget : NPCAction
	{
		public SharedVector3 targetLocation;
		public SharedBool clearVelocityAtEnd = true;
		public SharedBool flipOnHitWall;

		public SharedFloat jumpMinDuration = 0.5f;
		public SharedFloat jumpMaxDuration = 2f;
		public SharedFloat jumpBaseSpeed = 2f;
		public SharedFloat jumpMinDistance = 0.25f;
		private bool startedJumping = false;
		private float startTime = 0f;
		private float jumpDuration = 0f;
		private bool jumpIgnored = false;

		public override void OnStart()
		{
			base.OnStart();

			// Distance is taken from the offset after it passes through GetScreenMoveDir, the same
			// conversion later applied to the launch velocity.
			var distance = npcController.GetScreenMoveDir(targetLocation.Value - transform.position).magnitude;
			jumpIgnored = distance <= jumpMinDistance.Value;
			if (jumpIgnored) return;

			// Flight time is distance over base speed, clamped: 3 units at speed 2 gives 1.5 s,
			// while 0.6 units gives 0.3 s and is raised to 0.5 s.
			jumpDuration = Mathf.Clamp(distance / jumpBaseSpeed.Value, jumpMinDuration.Value, jumpMaxDuration.Value);
			Vector3 jumpVelocity = MathUtils.CalculateBestVelocityToTarget(transform.position, targetLocation.Value, jumpDuration, npcController.Gravity);
			npcController.Velocity = npcController.GetScreenMoveDir(jumpVelocity);
			startedJumping = false;
			startTime = Time.time;
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}
			if (jumpIgnored)
			{
				return TaskStatus.Success;
			}

			if (flipOnHitWall.Value && (npcController.LastCollisionFlags & CollisionFlags.Sides) == CollisionFlags.Sides)
			{
				npcController.FlipDirection();
				npcController.Velocity = new Vector2(-npcController.Velocity.x, npcController.Velocity.y);
			}

			if (!startedJumping)
			{
				if (!npcController.IsGrounded) startedJumping = true;
				return TaskStatus.Running;
			}

			// Once airborne, landing ends the task, and so does running 2.5% past the planned
			// flight time, e.g. 1.5375 s for a 1.5 s jump; before takeoff neither check applies.
			if (npcController.IsGrounded || Time.time - startTime > jumpDuration * 1.025f)
			{
				if (clearVelocityAtEnd.Value) npcController.Velocity = Vector2.zero;
				return TaskStatus.Success;
			}

			return TaskStatus.Running;
		}
	}
}
