/*
 * Behavior-tree condition comparing the distance from the NPC's Center to a shared point against a
 * threshold. It compares squared values, so it never takes a square root.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks.Basic.Math;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if distance to point meets requirements.")]
	[TaskCategory("NPCController")]
	public class DistanceFromPoint : NPCConditional
	{
		[Tooltip("The operation to perform")]
		public FloatComparison.Operation operation;
		[Tooltip("The point to check distance to")]
		public SharedVector3 point;
		[Tooltip("The value to check distance against")]
		public SharedFloat value;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}

			// Squaring the threshold matches the squared distance below, e.g. value 3 gives 9 and
			// a point 2 units away gives 4, so LessThan succeeds. A negative value squares to the
			// same result as its positive.
			float comparisonValue = value.Value * value.Value;

			// Measured from npcController.Center, not the transform root.
			float tempDistance = (point.Value - npcController.Center).sqrMagnitude;

			switch(operation) {
				case FloatComparison.Operation.LessThan:
					if(tempDistance < comparisonValue) {
						return TaskStatus.Success;
					}
					break;

				case FloatComparison.Operation.LessThanOrEqualTo:
					if(tempDistance <= comparisonValue) {
						return TaskStatus.Success;
					}
					break;

				// Exact equality on squared floats rarely matches unless the values are identical.
				case FloatComparison.Operation.EqualTo:
					if(tempDistance == comparisonValue) {
						return TaskStatus.Success;
					}
					break;

				case FloatComparison.Operation.NotEqualTo:
					if(tempDistance != comparisonValue) {
						return TaskStatus.Success;
					}
					break;

				case FloatComparison.Operation.GreaterThanOrEqualTo:
					if(tempDistance >= comparisonValue) {
						return TaskStatus.Success;
					}
					break;

				case FloatComparison.Operation.GreaterThan:
					if(tempDistance > comparisonValue) {
						return TaskStatus.Success;
					}
					break;
			}
			return TaskStatus.Failure;
		}
		
	}
	
}
