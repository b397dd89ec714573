/*
 * Base for tasks that drive a RollyPollyBotController. It works like the drill-boss base, but it
 * only needs the cast to succeed and does not check for metadata.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
	using UnityEngine;
	
	[TaskCategory("NPCController/RollyPolly")]
	public abstract class RollyPollyBotAction : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseStatus = base.OnUpdate();
			if (baseStatus != TaskStatus.Success) return baseStatus;
			
			TaskStatus actionStatus = TaskStatus.Inactive;
			
			RollyPollyBotController rollyPollyBot = npcController as RollyPollyBotController;
			
			if (rollyPollyBot != null)
			{
				actionStatus = ExecuteAction(rollyPollyBot);
			}
			
			// A failed cast, or an Inactive result, is reported as Success.
			if (actionStatus != TaskStatus.Inactive)
			{
				return actionStatus;
			}
			
			return TaskStatus.Success;
		}
		
		public abstract TaskStatus ExecuteAction(RollyPollyBotController rollyPollyBot);
	}
}
