/*
 * Base for behaviour-tree tasks that drive a MegaDrillBotController. OnUpdate runs the NPCAction
 * check first, then calls ExecuteAction only when the controller is a drill boss that has spawn
 * metadata.
 */
namespace BehaviorDesigner.Runtime.Tasks
{
	using UnityEngine;
	
	[TaskCategory("NPCController/MegaDrillBot")]
	public abstract class MegaDrillBossAction : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus baseStatus = base.OnUpdate();
			if (baseStatus != TaskStatus.Success) return baseStatus;
			
			TaskStatus actionStatus = TaskStatus.Inactive;
			
			MegaDrillBotController megaDrill = npcController as MegaDrillBotController;
			
			if (megaDrill != null && megaDrill.MySpawnMetaData != null)
			{
				actionStatus = ExecuteAction(megaDrill);
			}
			
			// Inactive means there is nothing to report: a skipped call, or an ExecuteAction that
			// returns Inactive, ends the task as Success.
			if (actionStatus != TaskStatus.Inactive)
			{
				return actionStatus;
			}
			
			return TaskStatus.Success;
		}
		
		public abstract TaskStatus ExecuteAction(MegaDrillBotController megaDrill);
	}
}
