/*
 * Condition comparing the NPC's Posture with a chosen posture, optionally inverted.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskDescription("Checks if npc is in a posture")]
	[TaskCategory("NPCController")]
	public class IsInPosture : NPCConditional
	{
		public CharacterPosture posture;
		public bool invertedCheck = false;
		
		public override TaskStatus OnUpdate ()
		{
			// Any non-success base status is returned unchanged before the posture is compared.
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			if(!invertedCheck){
				// Checks if npcController.Posture == posture
				if(npcController.Posture == posture){
					return TaskStatus.Success;
				}
			} else {
				// Checks if npcController.Posture != posture
				if(npcController.Posture != posture){
					return TaskStatus.Success;
				}
			}
			
			return TaskStatus.Failure;
	
		}
	}
	
}
