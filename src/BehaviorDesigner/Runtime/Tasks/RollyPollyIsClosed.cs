/*
 * Condition task that succeeds while the bot is in rigid-body mode and fails otherwise.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
	using UnityEngine;
	
	[TaskCategory("NPCController/RollyPolly")]
	public class RollyPollyIsClosed : RollyPollyBotAction
	{
		public override TaskStatus ExecuteAction(RollyPollyBotController rollyPollyBot)
		{			
			return rollyPollyBot.IsInRigidBodyMode ? TaskStatus.Success : TaskStatus.Failure;
		}
	}	
}
