/*
 * Compares how long the NPC has been in its current phase against a shared float, and returns
 * Success when the chosen comparison holds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Returns Success if the time in current phase meets requirements.")]
	public class CheckTimeInPhase : NPCConditional
	{
		[Tooltip("The operation to perform")]
		public Basic.Math.FloatComparison.Operation operation;
		[Tooltip("The value to check against")]
		public SharedFloat value;

		public override TaskStatus OnUpdate()
		{
			if (base.OnUpdate() == TaskStatus.Failure)
			{
				return TaskStatus.Failure;
			}

			// The time comes from the controller as it is; this task keeps no timer of its own.
			float time = npcController.TimeInCurrentPhase;

			switch (operation)
			{
				case Basic.Math.FloatComparison.Operation.LessThan: return time < value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.LessThanOrEqualTo: return time <= value.Value ? TaskStatus.Success : TaskStatus.Failure;
				// Exact equality on an elapsed time almost never holds from frame to frame; use
				// the ordered operations for thresholds.
				case Basic.Math.FloatComparison.Operation.EqualTo: return time == value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.NotEqualTo: return time != value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.GreaterThanOrEqualTo: return time >= value.Value ? TaskStatus.Success : TaskStatus.Failure;
				case Basic.Math.FloatComparison.Operation.GreaterThan: return time > value.Value ? TaskStatus.Success : TaskStatus.Failure;
			}
			// Reached only for an operation not listed above.
			return TaskStatus.Failure;
		}
	}
}
