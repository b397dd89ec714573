/*
 * Behavior-tree tasks that let a helicopter boss's tree read from and drive its controller. Every
 * task runs through the shared OnUpdate in the abstract base, which first runs the common NPC
 * update and then passes a cast HeliChopperController to the subclass's ExecuteAction, but only
 * when spawn metadata is present. Getter tasks write positions or flags from the spawn metadata or
 * controller into shared variables that later tasks read. Command tasks set controller flags or
 * call its methods. Query tasks turn a controller flag into Success or Failure, and a subclass
 * returns Inactive to mean it gives no verdict.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    /// <summary>
    /// A base class to make sure all actionssend out a valid ChopperBossController
    /// </summary>
    [TaskCategory("NPCController/HeliChopper")]
    public abstract class ChopperBossAction : NPCAction
    {
        /// <summary>
        /// Merges the NPC-level check with the subclass result. For example, a query task returning
        /// Failure is passed through unchanged. A task returning Inactive ends as Success, as does
        /// a tree on a non-chopper NPC or on one without spawn metadata.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            TaskStatus retVal = base.OnUpdate();
            // A Running or Failure result from the base update is returned at once, so
            // ExecuteAction only runs after the common update succeeds.
            if (retVal != TaskStatus.Success)
            {
                return retVal;
            }

            // Inactive by default.
            TaskStatus isFinished = TaskStatus.Inactive;

            // Here's the magic! Cast to the controller and make sure it's valid before doing any sort of action.
            HeliChopperController chopperController = npcController as HeliChopperController;
            // The metadata check matters because most subclasses dereference MySpawnMetaData with
            // no null check of their own.
            if (chopperController != null && chopperController.MySpawnMetaData != null)
            {
                isFinished = ExecuteAction(chopperController);
            }

            // Inactive is only an internal sentinel here; it is mapped to Success and is never
            // handed back to the tree by this method.
            if (isFinished != TaskStatus.Inactive)
            {
                return isFinished;
            }

            return TaskStatus.Success;
        }

        /// <summary>
        /// Abstract excution method to be called on the controller if it's not null.
        /// </summary>
        /// <returns></returns>
        public abstract TaskStatus ExecuteAction(HeliChopperController chopper);
    }

    /// <summary>
    /// Action to get a new location at the Chopper's idle point.
    /// </summary>
    [TaskCategory("NPCController")]
    public class ChopperGetIdleLocation : ChopperBossAction
    {
        public SharedVector3 idleLocation;

        // The chopper finds a location to move to and path to
        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Each run asks the idle point for a fresh target, so repeated runs can give different
            // positions. The shared variable must be bound in the task's inspector before this
            // assignment can succeed.
            idleLocation.Value = chopper.MySpawnMetaData.idlePoint.AcquireNewTargetPosition();
            return TaskStatus.Inactive;
        }
    }

    /// <summary>
    /// Writes a new target from the spawn metadata's wander area into wanderLocation, for later
    /// movement tasks to read.
    /// </summary>
    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperGetWanderLocation : ChopperBossAction
    {
        public SharedVector3 wanderLocation;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            wanderLocation.Value = chopper.MySpawnMetaData.wanderArea.AcquireNewTargetPosition();
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperGetClawWeaponHit : ChopperBossAction
    {
        public SharedBool clawWeaponHit;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Copies a snapshot of the flag without clearing it; ChopperResetClawWeaponHit is the
            // task that clears it.
            clawWeaponHit.Value = chopper.ClawWeaponHit;
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperResetClawWeaponHit : ChopperBossAction
    {
        public SharedVector3 idleLocation;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Clears the flag that ChopperGetClawWeaponHit reads, so a later read reports false
            // unless it is set again.
            chopper.ClawWeaponHit = false;
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperCanFireLeftTurret : ChopperBossAction
    {
        public SharedBool canFire;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Binding canFire is optional; the task's return value still reports the turret state
            // when no variable is bound.
            if (canFire != null)
            {
                canFire.Value = chopper.LeftTurretCanFire;
            }

            // Unlike the getters, this returns a real verdict, so the task can gate a firing
            // branch directly as a conditional.
            return chopper.LeftTurretCanFire ? TaskStatus.Success : TaskStatus.Failure;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperCanFireRightTurret : ChopperBossAction
    {
        public SharedBool canFire;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            if (canFire != null)
            {
                // Same pattern as the left turret, reading the right turret's flag.
                canFire.Value = chopper.RightTurretCanFire;
            }

            return chopper.RightTurretCanFire ? TaskStatus.Success : TaskStatus.Failure;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperStartSweepLasers : ChopperBossAction
    {
        public SharedFloat sweepRotationSpeed;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Starts the sweep and returns at once. Pair it with ChopperWaitForSweepLasers to hold
            // the tree until the sweep ends.
            chopper.StartSweepLasers(sweepRotationSpeed.Value);
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperEnableIdleLasers : ChopperBossAction
    {
        public SharedFloat sweepRotationSpeed;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Only sets the flag; ChopperAreIdleLasersEnabled reads it back as Success or Failure.
            chopper.AreIdleLasersEnabled = true;
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperDisableIdleLasers : ChopperBossAction
    {
        public SharedFloat sweepRotationSpeed;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            chopper.AreIdleLasersEnabled = false;
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperAreIdleLasersEnabled : ChopperBossAction
    {
        public SharedFloat sweepRotationSpeed;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            return chopper.AreIdleLasersEnabled ? TaskStatus.Success : TaskStatus.Failure;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperWaitForSweepLasers : ChopperBossAction
    {
        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Returns Running while the sweep is active, so the tree stays on this task across
            // updates, and returns Success once the controller reports it inactive.
            return chopper.SweepLasersActive ? TaskStatus.Running : TaskStatus.Success;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperGetFGMissilePoint : ChopperBossAction
    {
        public SharedVector3 fgMissilePoint;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // The int overload of Random.Range excludes its upper bound, so the index runs from 0
            // to Length - 1. The array must hold at least one point.
            fgMissilePoint.Value = chopper.MySpawnMetaData.foregroundMissilePoints[UnityEngine.Random.Range(0, chopper.MySpawnMetaData.foregroundMissilePoints.Length)].AcquireNewTargetPosition();
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperGetChargePoints : ChopperBossAction
    {
        public SharedVector3 startChargePoint;
        public SharedVector3 endChargePoint;

        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Range(0, 2) yields 0 or 1 with equal odds, which picks the side the charge starts
            // from. The end point is always taken from the opposite side.
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                startChargePoint.Value = chopper.MySpawnMetaData.chargePointLeft.AcquireNewTargetPosition();
                endChargePoint.Value = chopper.MySpawnMetaData.chargePointRight.AcquireNewTargetPosition();
            }
            else
            {
                startChargePoint.Value = chopper.MySpawnMetaData.chargePointRight.AcquireNewTargetPosition();
                endChargePoint.Value = chopper.MySpawnMetaData.chargePointLeft.AcquireNewTargetPosition();
            }

            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperActivateForwardTriggers : ChopperBossAction
    {
        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            // Fire-and-forget command: the task reports no verdict, so the base turns it into
            // Success in the same update.
            chopper.ActivateForwardTriggers();
            return TaskStatus.Inactive;
        }
    }

    [TaskCategory("NPCController/HeliChopper")]
    public class ChopperActivateSideTriggers : ChopperBossAction
    {
        public override TaskStatus ExecuteAction(HeliChopperController chopper)
        {
            chopper.ActivateSideTriggers();
            return TaskStatus.Inactive;
        }
    }
}
