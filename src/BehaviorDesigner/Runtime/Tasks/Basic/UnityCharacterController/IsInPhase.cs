/*
 * Condition comparing the NPC's CurrentPhase with a shared phase number, optionally inverted.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Checks if npc is in a phase")]
	[TaskCategory("NPCController")]
	public class IsInPhase : NPCConditional
	{
		public SharedInt phase;
		public bool invertedCheck = false;
		
		public override TaskStatus OnUpdate ()
		{
			// Unlike the conditions that only filter Failure, any non-success base status, Running
			// included, is returned as is.
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(!invertedCheck){
				// Checks if npcController.CurrentPhase == phase.Value
				if(npcController.CurrentPhase == phase.Value){
					return TaskStatus.Success;
				}
			} else {
				// Checks if npcController.CurrentPhase != phase.Value
				if(npcController.CurrentPhase != phase.Value){
					return TaskStatus.Success;
				}
			}
			
			return TaskStatus.Failure;

		}
	}
	
}
