/*
 * Launches the NPC with a velocity that depends on which way it faces, then on each tick can
 * bounce it off side walls. It waits for the NPC to leave the ground and land again, then zeroes
 * the velocity and succeeds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Makes an NPC Jump.")]
	[TaskCategory("NPCController")]
	public class Jump : NPCAction
	{
		[Tooltip("The velocity to add")]
		public SharedFloat horizontalVelocity;
		[Tooltip("The vertical velocity to add")]
		public SharedFloat verticalVelocity;
		[Tooltip("Indicates if the npc should flip when a wall is hit, or just stop")]
		public SharedBool flipOnHitWall;

		private bool startedJumping = false;

		public override void OnStart()
		{
			base.OnStart();

			// Horizontal speed is mirrored by facing: with a value of 3 and the NPC facing left,
			// the velocity becomes (-3, vertical).
			npcController.Velocity = new Vector2(npcController.IsFacingRight ? horizontalVelocity.Value : -horizontalVelocity.Value,
				verticalVelocity.Value);

			startedJumping = false;
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}

			if (flipOnHitWall.Value && (npcController.LastCollisionFlags & CollisionFlags.Sides) == CollisionFlags.Sides)
			{
				npcController.FlipDirection();
				npcController.Velocity = new Vector2(-npcController.Velocity.x, npcController.Velocity.y);
			}

			// The NPC is still grounded at takeoff, so success is withheld until it has first been
			// seen airborne.
			if (!startedJumping)
			{
				if (!npcController.IsGrounded) startedJumping = true;
				return TaskStatus.Running;
			}

			if (npcController.IsGrounded)
			{
				npcController.Velocity = Vector2.zero;
				return TaskStatus.Success;
			}

			return TaskStatus.Running;
		}
	}
}
