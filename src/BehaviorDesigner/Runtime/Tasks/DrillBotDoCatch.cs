/*
 * Behavior tree action that stays Running until the drill bot controller's catch reports
 * completion.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskCategory("NPCController/DrillBot")]
    public class DrillBotDoCatch : NPCAction
    {
        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
                return status;

            // Requires a DrillBotController; with any other controller type the cast gives null.
            if ((npcController as DrillBotController).DoCatch())
                return TaskStatus.Success;
            else
                return TaskStatus.Running;
        }
    }
}
