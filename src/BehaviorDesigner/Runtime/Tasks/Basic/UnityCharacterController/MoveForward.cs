/*
 * Drives the NPC forward each tick at a speed multiplier, optionally succeeding when a side
 * collision is reported or right after each step.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Moves the NPC forward with speed multiplier.")]
	[TaskCategory("NPCController")]
	public class MoveForward : NPCAction
	{
		[Tooltip("Should return Success immediately instead of Running")]
		public SharedBool successAlways;
		[Tooltip("Should return success on collide with wall")]
		public SharedBool successOnHitWall;
		[Tooltip("Should return success on encountering a ledge")]
		public SharedBool successOnFindLedge;
		[Tooltip("The speed multiplier")]
		public SharedFloat speedMult;

		/// <summary>
		/// Set on the tick that reports a wall hit, so the next tick moves forward instead of
		/// succeeding again on the same collision flags; it is not cleared on start.
		/// </summary>
		protected bool hitWall;

		private MoveForward()
		{
			if (speedMult == null)
			{
				speedMult = new SharedFloat();
				speedMult.Value = 1;
			}
		}

		public override TaskStatus OnUpdate()
		{
			TaskStatus superStatus = base.OnUpdate();
			if (superStatus != TaskStatus.Success)
			{
				return superStatus;
			}

			if (successOnHitWall.Value && !hitWall && (npcController.LastCollisionFlags & CollisionFlags.Sides) == CollisionFlags.Sides)
			{
				hitWall = true;
				return TaskStatus.Success;
			}
			// Clearing the flag here makes wall success and a forward step alternate while the NPC
			// stays against the wall.
			hitWall = false;
			npcController.MoveForward(speedMult.Value);

			return (successAlways.Value ? TaskStatus.Success : TaskStatus.Running);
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
