/*
 * Boss condition that succeeds only when the target posture is not a left or right turn. It also
 * needs aimVectorPolar to equal playerVectorPolar under that type's == operator. While turning it
 * always fails, even if the two vectors match.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if NPC is aiming at the combat target")]
	[TaskCategory("BossController")]
	public class IsBossAimingAtCombatTarget : BossConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool onTarget = false;
			if(bossController.TargetPosture != CharacterPosture.TURNING_LEFT && 
			   bossController.TargetPosture != CharacterPosture.TURNING_RIGHT && 
			   bossController.aimVectorPolar == bossController.playerVectorPolar){
				onTarget = true;
			}
			return (onTarget) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
