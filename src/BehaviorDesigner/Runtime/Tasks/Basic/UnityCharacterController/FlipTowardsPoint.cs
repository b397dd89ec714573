/*
 * Action that turns the NPC toward a shared point and succeeds. A non-success status from the base
 * check is returned unchanged, and the flip is then skipped.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Turns NPC to face a given point. Returns Success.")]
	public class FlipTowardsPoint : NPCAction
	{
		public SharedVector3 point;

		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			npcController.FlipTowardsPoint(point.Value);
			return TaskStatus.Success;
		}
	}
	
}
