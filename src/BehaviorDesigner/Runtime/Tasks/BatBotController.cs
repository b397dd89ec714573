/*
 * Moves a bat NPC up and down over a set duration by sweeping a sine through one full period from
 * -π to π. Its vertical speed goes negative, then positive, and ends at zero. The behavior tree
 * task calls StartBobbing in OnStart and ProcessBobbing every tick until the timer runs out.
 * ProcessBobbing can also fire weapon slot 0 near the end of the sweep.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class BatBotController : NPCController
{
    /// <summary>
    /// One full sine period, swept once per bob.
    /// </summary>
    public const float SineWindowSize = Mathf.PI * 2f;
    public const float SineWindowMin = -Mathf.PI;
    public const float SineWindowMax = Mathf.PI;

    protected float timer = 0f;
    protected float currentSinePosition = SineWindowMin;
    protected float currentSineSpeed = 1f;

    public void StartBobbing(SharedFloat duration, SharedFloat maxSpeed, SharedFloat currentSpeed) {
        timer = duration.Value;
        currentSinePosition = SineWindowMin;
        // Sweep rate in radians per second. A duration of 2 gives π per second.
        currentSineSpeed = SineWindowSize / duration.Value;
        currentSpeed = Mathf.Sin(currentSinePosition) * maxSpeed.Value;
    }
    public bool ProcessBobbing(SharedFloat duration, SharedFloat maxSpeed, SharedFloat currentSpeed, SharedBool attackEnabled) {
        bool done = false;
        // The countdown clamps at zero and flags completion on the tick that reaches it.
        timer -= Time.deltaTime;
        if (timer <= 0) {
            timer = 0;
            done = true;
        }
        // Fires once 75% of the remaining time is at or below the weapon's charge time. With a 0.6
        // s charge it fires when 0.8 s remain. Attack must be enabled and slot 0 must not already
        // be firing.
        if (attackEnabled.Value && weaponSlots.Length > 0 && weaponSlots[0] != null && !weaponSlots[0].IsBusyFiring && timer * 0.75f <= weaponSlots[0].chargeTime.FloatValue) {
            weaponSlots[0].FireWeapon();
        }

        // The position comes from the elapsed fraction, not from summed speed. With duration 2 and
        // 0.5 s left, the fraction is 0.75, which gives position π/2 and peak upward speed.
        currentSinePosition = Mathf.Lerp(SineWindowMin, SineWindowMax, 1f - (timer / duration.Value));
        currentSpeed.Value = Mathf.Sin(currentSinePosition) * maxSpeed.Value;
        // Only the vertical velocity is replaced, and the horizontal part is kept.
        Velocity = new Vector2(Velocity.x, currentSpeed.Value);

        return done;
    }
}

namespace BehaviorDesigner.Runtime.Tasks {
    [TaskCategory("NPCController/BatBot")]
    public abstract class BatBotAction : NPCAction
    {
        /// <summary>
        /// Runs ExecuteAction only after base success and for a BatBotController. An Inactive
        /// result becomes Success.
        /// </summary>
        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            TaskStatus customTaskStatus = TaskStatus.Inactive;
            BatBotController bat = npcController as BatBotController;
            if (bat != null) {
                customTaskStatus = ExecuteAction(bat);
            }
            if (customTaskStatus != TaskStatus.Inactive) return customTaskStatus;
            return TaskStatus.Success;
        }

        public abstract TaskStatus ExecuteAction(BatBotController bat);
    }

    public class BatBotProcessBobbing : BatBotAction
    {
        /// <summary>
        /// currentSpeed is written back every tick, so other tasks sharing the variable can read
        /// the bob speed.
        /// </summary>
        public SharedBool attackEnabled = true;
        public SharedFloat duration = 2f;
        public SharedFloat maxSpeed = 1f;
        public SharedFloat currentSpeed = 0f;

        public override void OnStart() {
            // Resets the bob at task start, so each run begins at -π with a full timer.
            base.OnStart();
            (npcController as BatBotController).StartBobbing(duration, maxSpeed, currentSpeed);
        }

        public override TaskStatus ExecuteAction(BatBotController bat) {
            // Stays Running until the timer reaches zero.
            if (!bat.ProcessBobbing(duration, maxSpeed, currentSpeed, attackEnabled))
                return TaskStatus.Running;
            return TaskStatus.Success;
        }
    }
}
