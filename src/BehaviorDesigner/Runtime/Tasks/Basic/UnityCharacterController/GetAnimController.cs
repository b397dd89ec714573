/*
 * Action that writes the NPC's animController game object into a shared variable. It succeeds only
 * when that object exists.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Get the Anim controller game object. Returns Success if it was found.")]
	public class GetAnimController : NPCAction
	{
		public SharedGameObject animController;

		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(npcController.animController != null){
				animController.Value = npcController.animController.gameObject;
			} else {
				// Clearing the variable keeps a stale object from a previous run from being read
				// downstream.
				animController.Value = null;
			}

			return (animController.Value != null) ? TaskStatus.Success : TaskStatus.Failure;

		}
	}
	
}
