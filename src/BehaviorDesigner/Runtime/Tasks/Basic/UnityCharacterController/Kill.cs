/*
 * On the first tick the throttling base class lets through, tells the NPC controller to kill the
 * NPC and reports success.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Kills an NPC.  Returns success")]
	public class Kill : NPCAction
	{
		public override TaskStatus OnUpdate()
		{
			TaskStatus superResult = base.OnUpdate();
			if (superResult != TaskStatus.Success)
			{
				return superResult;
			}
			npcController.Kill();
			return TaskStatus.Success;
		}
	}
}
