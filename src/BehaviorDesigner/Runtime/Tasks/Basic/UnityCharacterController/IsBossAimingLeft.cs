/*
 * Boss condition that treats a positive x in playerVectorPolar as the player being on the left. An
 * x of exactly zero fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("BossController")]
	[TaskDescription("Returns Success if NPC has a target that is on the left.")]
	public class IsBossAimingLeft : BossConditional
	{
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			
			bool onLeft = bossController.playerVectorPolar.x > 0;
			return (onLeft) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
