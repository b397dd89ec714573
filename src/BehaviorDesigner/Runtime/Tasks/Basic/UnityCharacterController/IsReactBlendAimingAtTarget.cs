/*
 * Condition that asks the NPC whether its react-blend aim is on target. The angle in degrees is
 * passed as a fraction of a full turn.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.Basic.UnityCharacterController
{
	[TaskCategory("NPCController")]
	[TaskDescription("Returns Success if directly aiming at combat target")]
	public class IsReactBlendAimingAtTarget : NPCConditional
	{
		[Tooltip("How narrow the aiming angle needs to be in degrees")]
		public float aimingAngle;

		public override void OnStart ()
		{
			base.OnStart();
		}

		public override TaskStatus OnUpdate ()
		{
			if(base.OnUpdate() == TaskStatus.Failure){
				return TaskStatus.Failure;
			}
		
			// Example: aimingAngle 90 is passed as 0.25, and 360 as 1.
			bool isAiming = npcController.IsReactBlendAimingAtTarget(aimingAngle/360.0f);

            return (isAiming) ? TaskStatus.Success : TaskStatus.Failure;
        }
	}
	
}
