/*
 * Boss condition that mirrors the controller's IsLookingAtCombatTarget property as Success or
 * Failure.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Returns Success if looking at combat target")]
	[TaskCategory("BossController")]
	public class IsBossLookingAtCombatTarget : BossConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isLooking = bossController.IsLookingAtCombatTarget;
			return (isLooking) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
