/*
 * Action that turns the NPC to face the opposite way and succeeds. A non-success status from the
 * base check is returned unchanged.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Turns NPC to face opposite direction. Returns Success.")]
	public class FlipDirection : NPCAction
	{
		public override TaskStatus OnUpdate ()
		{
			TaskStatus s = base.OnUpdate();
			if(s != TaskStatus.Success)
				return s;
			
			npcController.FlipDirection();
			return TaskStatus.Success;
		}
	}
	
}
