/*
 * Compares the NPC's damage counter with a shared integer using the chosen operation, and returns
 * Success when the comparison holds.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController"), TaskDescription("Returns Success if damage counter meets requirements.")]
	public class CheckDamageCounter : NPCConditional
	{
		[Tooltip("The operation to perform")]
		public Basic.Math.IntComparison.Operation operation;
		[Tooltip("The value to check damage counter against")]
		public SharedInt value;

		public override TaskStatus OnUpdate()
		{
			if (base.OnUpdate() == TaskStatus.Failure)
			{
				return TaskStatus.Failure;
			}

			int damageCounter = npcController.DamageCounter;
			switch (operation)
			{
				// Each case tests the opposite condition for Failure. Example with a value of 3
				// and a counter of 3: LessThan gives Failure, while LessThanOrEqualTo gives
				// Success.
				case Basic.Math.IntComparison.Operation.LessThan: return damageCounter >= value.Value ? TaskStatus.Failure : TaskStatus.Success;
				case Basic.Math.IntComparison.Operation.LessThanOrEqualTo: return damageCounter > value.Value ? TaskStatus.Failure : TaskStatus.Success;
				case Basic.Math.IntComparison.Operation.EqualTo: return damageCounter != value.Value ? TaskStatus.Failure : TaskStatus.Success;
				case Basic.Math.IntComparison.Operation.NotEqualTo: return damageCounter == value.Value ? TaskStatus.Failure : TaskStatus.Success;
				case Basic.Math.IntComparison.Operation.GreaterThanOrEqualTo: return damageCounter < value.Value ? TaskStatus.Failure : TaskStatus.Success;
				case Basic.Math.IntComparison.Operation.GreaterThan: return damageCounter <= value.Value ? TaskStatus.Failure : TaskStatus.Success;
			}
			// Reached only for an operation value not listed above.
			return TaskStatus.Failure;
		}
	}
}
