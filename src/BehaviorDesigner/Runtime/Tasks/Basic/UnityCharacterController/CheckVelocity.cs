/*
 * Reduces the NPC's velocity to one number, chosen by velocityType, and compares it against a
 * shared float with the chosen operation. It returns Success when the comparison holds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Returns Success if the velocity matches the specified value.")]
	public class CheckVelocity : NPCConditional
	{
		[Tooltip("The operation to perform")]
		public Basic.Math.FloatComparison.Operation operation;
		[Tooltip("The value to check against")]
		public SharedFloat value;
		[Tooltip("The velocity type to check against")]
		public VelocityType velocityType;

		public override TaskStatus OnUpdate()
		{
			if (base.OnUpdate() == TaskStatus.Failure)
			{
				return TaskStatus.Failure;
			}

			// This stays 0 for any velocityType not handled below.
			float velocity = 0.0f;
			switch (velocityType)
			{
				case VelocityType.Magnitude:
					velocity = npcController.Velocity.magnitude;
					break;
				case VelocityType.Horizontal:
					// The sign is kept here, so Horizontal is negative when moving toward negative
					// x. Example: a velocity of (-3, 4, 0) gives Magnitude 5, Horizontal -3,
					// HorizontalMagnitude 3, Vertical 4 and VerticalMagnitude 4.
					velocity = npcController.Velocity.x;
					break;
				case VelocityType.HorizontalMagnitude:
					velocity = Mathf.Abs(npcController.Velocity.x);
					break;
				case VelocityType.Vertical:
					velocity = npcController.Velocity.y;
					break;
				case VelocityType.VerticalMagnitude:
					velocity = Mathf.Abs(npcController.Velocity.y);
					break;
			}

			// For example, with HorizontalMagnitude, GreaterThan and a value of 2, the velocity
			// (-3, 4, 0) gives 3 > 2, which is Success.
			switch (operation)
			{
				case Basic.Math.FloatComparison.Operation.LessThan: return velocity < value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.LessThanOrEqualTo: return velocity <= value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.EqualTo: return velocity == value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.NotEqualTo: return velocity != value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.GreaterThanOrEqualTo: return velocity >= value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.GreaterThan: return velocity > value.Value ? TaskStatus.Success : TaskStatus.Failure;
			}
			// Reached only for an operation not listed above.
			return TaskStatus.Failure;
		}
	}
}
