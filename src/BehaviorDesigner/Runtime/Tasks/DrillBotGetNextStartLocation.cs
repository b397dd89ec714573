/*
 * Behavior tree action that asks the drill bot controller for the next start position and rotation
 * through shared variables.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    [TaskCategory("NPCController/DrillBot")]
    public class DrillBotGetNextStartLocation : NPCAction
    {
        public SharedVector3 startLocation;
        public SharedQuaternion startRotation;

        public override TaskStatus OnUpdate()
        {
            TaskStatus status = base.OnUpdate();
            if (status != TaskStatus.Success)
                return status;

            // A false result maps to Failure, not Running, so the tree branches instead of
            // waiting.
            if ((npcController as DrillBotController).GetNextStartLocation(startLocation, startRotation))
                return TaskStatus.Success;
            else
                return TaskStatus.Failure;
        }
    }
}
