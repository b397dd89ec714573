/*
 * A beetle NPC that can be flipped. A hit from a player whose super jetpack is mid-fire interrupts
 * all its weapons, triggers the Flip animation, stops it, sets phase 3 and fires the registered
 * Interrupt tasks. Phase 3 also switches the death animation state and turns off the configured
 * BufGroups, which Update checks every frame. BeetleBotSetFlipInteruptions is the task that
 * supplies which Interrupt tasks to fire.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class BeetleBotController : NPCController
{
    public string flippedDeathAnimatorState;

    public BufGroup[] bufGroupsToDisableOnFlip;

    public Interrupt[] interruptTasks;

    /// <summary>
    /// Phase 3 is the flipped phase. Every other phase uses the normal death state.
    /// </summary>
    public override string DeathAnimatorState => (CurrentPhase != 3) ? deathAnimatorState : flippedDeathAnimatorState;

    protected void PerformInterruption() {
        if (interruptTasks != null) {
            for (int i = 0; i < interruptTasks.Length; i++) {
                if (interruptTasks[i] != null) {
                    // Each registered task is ended with Success, and null entries are skipped.
                    interruptTasks[i].DoInterrupt(BehaviorDesigner.Runtime.Tasks.TaskStatus.Success);
                }
            }
        }
    }

    public override int HandleSelfAttacked(StatWeapon.DamageTypes damageType, StatWeaponJaltaria.DamageElements damageElement, StatWeaponJaltaria.DamageClasses damageClass, int damage, StatCharacter damageSource) {
        // Only hits from a source with a PlayerController can flip the beetle. The damage itself
        // is always passed on to the base handler below.
        if (damageSource != null) {
            PlayerController playerController = damageSource.GetComponent<PlayerController>();
            if (playerController != null && playerController.JetPackSuper.IsBusyFiring) {
                for (int s = 0; s < weaponSlots.Length; s++) {
                    if (weaponSlots[s] != null) {
                        weaponSlots[s].Interrupt(false);
                    }
                }
                if (animController != null) {
                    animController.SetTrigger("Flip");
                }
                ClearVelocity(true);
                CurrentPhase = 3;
                PerformInterruption();
            }
        }
        return base.HandleSelfAttacked(damageType, damageElement, damageClass, damage, damageSource);
    }

    protected override void Update() {
        // The groups are re-evaluated every frame, so leaving phase 3 turns them back on.
        if (bufGroupsToDisableOnFlip != null) {
            for (int b = 0; b < bufGroupsToDisableOnFlip.Length; b++) {
                if (bufGroupsToDisableOnFlip[b] != null) {
                    bufGroupsToDisableOnFlip[b].IsBufGroupEnabled = CurrentPhase != 3;
                }
            }
        }
        base.Update();
    }
}

namespace BehaviorDesigner.Runtime.Tasks {
    [TaskCategory("NPCController/BeetleBot")]
    public abstract class BeetleBotAction : NPCAction
    {
        /// <summary>
        /// Runs ExecuteAction only after base success and for a BeetleBotController. An Inactive
        /// result becomes Success.
        /// </summary>
        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            TaskStatus customTaskStatus = TaskStatus.Inactive;
            BeetleBotController beetle = npcController as BeetleBotController;
            if (beetle != null) {
                customTaskStatus = ExecuteAction(beetle);
            }
            if (customTaskStatus != TaskStatus.Inactive) return customTaskStatus;
            return TaskStatus.Success;
        }

        public abstract TaskStatus ExecuteAction(BeetleBotController beetle);
    }

    [TaskCategory("NPCController/BeetleBot")]
    public class BeetleBotSetFlipInteruptions : BeetleBotAction
    {
        [Tooltip("The list of tasks to interrupt. Can be any number of tasks")]
        public Interrupt[] interruptTasks;

        /// <summary>
        /// Replaces the beetle's list rather than adding to it. Returning Inactive makes the
        /// wrapper report Success.
        /// </summary>
        public override TaskStatus ExecuteAction(BeetleBotController beetle) {
            beetle.interruptTasks = interruptTasks;
            return TaskStatus.Inactive;
        }
    }
}
