/*
 * Behavior tree condition that succeeds or fails by the drill bot controller's IsNodeSetIndexValid
 * flag, after the base NPC checks pass.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskCategory("NPCController/DrillBot")]
    public class DrillBotHasValidNodeSetIndex : NPCAction
    {
        public SharedVector3 startLocation;

        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
                return status;

            // Never returns Running: the check is answered within one update.
            if ((npcController as DrillBotController).IsNodeSetIndexValid)
                return TaskStatus.Success;
            else
                return TaskStatus.Failure;
        }
    }
}
