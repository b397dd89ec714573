/*
 * Action that writes the NPC's animController game object, or null, into a shared variable. Unlike
 * a found or not-found check, it succeeds even when null is written.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
    [TaskDescription("Gets the animator game object for a bot/npc.")]
	public class GetBotAnimator : NPCAction
	{
		public SharedGameObject animatorGameObject;

		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(npcController.animController != null){
				animatorGameObject.Value = npcController.animController.gameObject;
			} else {
				animatorGameObject.Value = null;
			}

			return TaskStatus.Success;

		}
	}
	
}
