/*
 * Action that stores the combat target's Center in a shared vector. It fails without writing when
 * the NPC has no combat target.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Get the Combat Targets location. Returns Success if target acquired.")]
	public class GetCombatTargetLocation : NPCAction
	{
		public SharedVector3 location;

		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(npcController.HasCombatTarget){
				location.Value = npcController.CombatTarget.Center;
			}

			return (npcController.HasCombatTarget) ? TaskStatus.Success : TaskStatus.Failure;

		}
	}
	
}
