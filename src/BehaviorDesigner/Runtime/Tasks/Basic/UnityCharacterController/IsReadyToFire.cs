/*
 * Condition that succeeds when the NPC reports the weapon in the given slot as ready to fire.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if weapon in specified slot is ready to fire.")]
	public class IsReadyToFire : NPCConditional
	{
		[Tooltip("Slot of weapon")]
		public SharedInt slot;
		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
			bool isReady = npcController.IsWeaponReadyToFire(slot.Value);
			return (isReady) ? TaskStatus.Success : TaskStatus.Failure;
		}
	}
	
}
