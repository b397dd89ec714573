/*
 * Behavior-tree condition that compares the NPC's distance to its combat target against a
 * threshold using a chosen comparison. The threshold may first be scaled by the player's
 * enemyVisionModifier. The distance is read from one of the controller's world-space or
 * screen-space properties, chosen by distanceType.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks.Basic.Math;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if distance to target meets requirements.")]
	[TaskCategory("NPCController")]
	public class DistanceFromCombatTarget : NPCConditional
	{
		[Tooltip("The operation to perform")]
		public FloatComparison.Operation operation;
		[Tooltip("The distance type to check against")]
		public DistanceType distanceType;
		[Tooltip("The value to check distance against")]
		public SharedFloat value;

		[Tooltip("This indicates if the distances to check should also apply the player stealth modifier.")]
		public bool applyEnemyVisionModifierFromPlayer = true;

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			// With no combat target this logs a warning and fails on every tick it runs.
			if(!npcController.HasCombatTarget){
				Debug.LogWarning("NPC doesn't have a combat target");
				return TaskStatus.Failure;		
			}

			float comparisonValue = value.Value;
			// Example: value 8 with modifier 1.5 gives 12; without GameManager or a player the
			// multiplier is 1 and 8 is used.
			if(applyEnemyVisionModifierFromPlayer){
				float playerModifier = 1.0f; 
				if(GameManager.Instance != null && GameManager.Instance.Player != null){
					playerModifier = GameManager.Instance.Player.Stats.enemyVisionModifier.FloatValue;
				}
				comparisonValue *= playerModifier;
			}

			float tempDistance = 0.0f;
			// Unlisted distance types behave as WorldSpace.
			switch(distanceType){
			case DistanceType.WorldSpace:
			default:
				tempDistance = npcController.DistanceToCombatTarget;
				break;
			case DistanceType.ScreenSpace:
				tempDistance = npcController.ScreenDistanceToCombatTarget;
				break;
			case DistanceType.ScreenSpaceHorizontal:
				tempDistance = npcController.HorizontalScreenDistanceToCombatTarget;
				break;
			case DistanceType.ScreenSpaceVertical:
				tempDistance = npcController.VerticalScreenDistanceToCombatTarget;
				break;
			}

			// EqualTo and NotEqualTo compare floats exactly; an operation value not listed here
			// drops to Failure.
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
