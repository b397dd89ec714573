/*
 * Behavior tree tasks that forward to a CannonBotController once the base NPCAction check
 * succeeds. One reads a fire-to location into a shared vector. One launches and stays Running
 * until DoLaunch reports true. One catches. One picks the next start location and fails when none
 * is given. One tests whether the node set index is valid.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks {
    [TaskCategory("NPCController/CannonBot")]
    public class CannonBotGetFireToLocation : NPCAction
    {
        /// <summary>
        /// Passed as the shared variable itself, so the value the controller writes is visible to
        /// other tasks using it.
        /// </summary>
        public SharedVector3 fireToLocation;

        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            (npcController as CannonBotController).GetFireToLocation(fireToLocation);

            return TaskStatus.Success;
        }
    }

    [TaskCategory("NPCController/CannonBot")]
    public class CannonBotDoLaunch : NPCAction
    {
        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            // Polled every tick until DoLaunch returns true.
            if ((npcController as CannonBotController).DoLaunch()) {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }

    [TaskCategory("NPCController/CannonBot")]
    public class CannonBotDoCatch : NPCAction
    {
        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            (npcController as CannonBotController).DoCatch();

            // Always succeeds, because DoCatch gives no result to check.
            return TaskStatus.Success;
        }
    }

    [TaskCategory("NPCController/CannonBot")]
    public class CannonBotGetNextStartLocation : NPCAction
    {
        public SharedVector3 startLocation;

        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            // Failure lets the tree branch away when no next start location is produced.
            if ((npcController as CannonBotController).GetNextStartLocation(startLocation)) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }

    [TaskCategory("NPCController/CannonBot")]
    public class CannonBotHasValidNodeSetIndex : NPCAction
    {
        public SharedVector3 startLocation;

        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            if ((npcController as CannonBotController).IsNodeSetIndexValid) {
                return TaskStatus.Success;
            }

            return TaskStatus.Failure;
        }
    }
}
