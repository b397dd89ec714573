/*
 * Behavior tree action that stays Running until the drill bot controller's launch reports
 * completion, after the base NPC checks succeed.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskCategory("NPCController/DrillBot")]
    public class DrillBotDoLaunch : NPCAction
    {
        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            // Any non-Success base status is passed through without touching the controller.
            if (status != TaskStatus.Success)
                return status;

            if ((npcController as DrillBotController).DoLaunch())
                return TaskStatus.Success;
            else
                return TaskStatus.Running;
        }
    }
}
