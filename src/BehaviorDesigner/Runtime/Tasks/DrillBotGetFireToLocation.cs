/*
 * Behavior tree action that has the drill bot controller write its fire-to position into a shared
 * variable, then succeeds at once.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskCategory("NPCController/DrillBot")]
    public class DrillBotGetFireToLocation : NPCAction
    {
        public SharedVector3 fireToLocation;

        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
                return status;

            (npcController as DrillBotController).GetFireToLocation(fireToLocation);

            // Only the base status can make this task return something other than Success.
            return TaskStatus.Success;
        }
    }
}
