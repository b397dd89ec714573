/*
 * Behavior-tree condition that succeeds when the target sits in front of a weapon slot's forward
 * axis, within a depth and a side-distance limit. OnStart resolves the target once and caches its
 * EntityControllerBase in targetController. OnUpdate picks a ray origin and a target point, then
 * hands both to MathUtils.DistanceAlongVector. That call returns the depth along the ray and the
 * perpendicular distance from it. Both limits are scaled by the player's enemyVisionModifier
 * before the test. TargetCenter uses the controller cached at start, while TargetRoot resolves the
 * target again on every tick.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks.Basic.Math;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
    [TaskDescription("Checks the depth and perpendicular distance along the weapon vector, returns success if check is true.")]
	public class DistanceAlongWeaponVector : NPCConditional
	{
		[Tooltip("The perpendicular distance value to check against")]
		public SharedFloat perpendicularValue;
		
		[Tooltip("The depth distance value to check against")]
		public SharedFloat depthValue;

		[Tooltip("The weapon slot to use to get the weapon vector.")]
		public SharedInt weaponSlot;

		[Tooltip("Where to grab the weapon position from.")]
		public WeaponPositionType weaponPositionType;

		[Tooltip("The target to check the distance against.")]
		public SharedGameObject target;
		/// <summary>
		/// Set in OnStart from the resolved target and read only by the TargetCenter case in
		/// OnUpdate.
		/// </summary>
		protected EntityControllerBase targetController = null;

		[Tooltip("This indicates if the combat target should be checked against, ignoring the actual target.")]
		public bool checkCombatTarget = true;

		[Tooltip("This indicates if the distances to check should also apply the player stealth modifier.")]
		public bool applyEnemyVisionModifierFromPlayer = true;

		[Tooltip("Where to grab the target position from.")]
		public TargetPositionType targetPositionType = TargetPositionType.TargetCenter;

        public override void OnStart ()
        {
            base.OnStart ();
			var t = target.Value;
			// With checkCombatTarget on, the shared target field is ignored; a missing combat
			// target yields null even when target is assigned.
			if(checkCombatTarget){
				t = (npcController.CombatTarget != null) ? npcController.CombatTarget.gameObject : null;
			}
			if(t != null){
				targetController = t.GetComponent<EntityControllerBase>();
			}
        }

        public override TaskStatus OnUpdate ()
        {
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			// Guards the array index, so a negative or too-large slot fails the task instead of
			// throwing.
			if(weaponSlot.Value < 0 || weaponSlot.Value >= npcController.weaponSlots.Length){
				return TaskStatus.Failure;
			}
			
			// Direction always comes from the slot's forward axis; the origin is chosen
			// separately, so the ray can start at the owner while pointing where the weapon
			// points.
			Vector3 weaponDir = npcController.weaponSlots[weaponSlot.Value].transform.forward;

			Vector3 weaponOrigin = Vector3.zero;
			switch(weaponPositionType){
			case WeaponPositionType.OwnerRoot:
				weaponOrigin = npcController.transform.position;
				break;
			case WeaponPositionType.OwnerCenter:
				weaponOrigin = npcController.Center;
				break;
			case WeaponPositionType.WeaponRoot:
			// Any unlisted enum value falls through to the weapon's own position.
			default:
				weaponOrigin = npcController.weaponSlots[weaponSlot.Value].transform.position;
				break;
			}

			Vector3 targetPosition = Vector3.zero;
			switch(targetPositionType){
			case TargetPositionType.TargetCenter:
				// Depends on the component cached at start; a target without EntityControllerBase
				// fails on every tick until the task restarts.
				if(targetController == null){
					return TaskStatus.Failure;
				}
				targetPosition = targetController.Center;
				break;
			case TargetPositionType.TargetRoot:
			default:
				var t = target.Value;
				if(checkCombatTarget){
					t = (npcController.CombatTarget != null) ? npcController.CombatTarget.gameObject : null;
				}
				if(t == null){
					return TaskStatus.Failure;
				}
				targetPosition = t.transform.position;
				break;
			}

			float depth = float.PositiveInfinity;
			float perp = float.PositiveInfinity;
			MathUtils.DistanceAlongVector(weaponOrigin, weaponDir, targetPosition, out depth, out perp);

			float depthToCheck = depthValue.Value;
			float perpToCheck = perpendicularValue.Value;
			// Both limits shrink or grow together, e.g. depth 10 and perp 2 with modifier 0.5
			// become 5 and 1; with no GameManager or player the modifier stays 1.
			if(applyEnemyVisionModifierFromPlayer){
				float playerModifier = 1.0f;
				if(GameManager.Instance != null && GameManager.Instance.Player != null){
					playerModifier = GameManager.Instance.Player.Stats.enemyVisionModifier.FloatValue;
				}
				depthToCheck *= playerModifier;
				perpToCheck *= playerModifier;
			}

			// Negative depth means the target is behind the origin, so it fails whatever its
			// perpendicular distance.
			if(depth >= 0 && depth <= depthToCheck && perp <= perpToCheck){
				return TaskStatus.Success;
			}

            return TaskStatus.Failure;
        }
	}
	
}
