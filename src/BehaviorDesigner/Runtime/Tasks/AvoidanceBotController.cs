/*
 * An NPC that dodges the player's jetpack dash. While AI is enabled it listens to firing events
 * from both jetpacks. Each firing that comes outside the cooldown checks whether the dash would
 * reach the bot while heading toward it. If it would, the bot moves to one of two points off the
 * dash line. Update then calls ProcessDodging each frame, which slows the move until time,
 * distance or movement state ends the dodge, and a coroutine then holds a cooldown. The IsTired
 * animator flag and the ready/not-ready objects show whether a dodge is available. Two behavior
 * tree tasks expose IsDodging and IsDodgeOnCooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvoidanceBotController : NPCController
{
    public GameObject dodgeReadyObject;
    public GameObject dodgeNotReadyObject;

    /// <summary>
    /// Distance of each candidate target from the bot. It is also the travel distance that
    /// ProcessDodging counts as a complete dodge.
    /// </summary>
    public float dodgeDistance = 3f;
    /// <summary>
    /// Upper limit in seconds on a single dodge.
    /// </summary>
    public float dodgeMaxDuration = 1f;
    public float dodgeCooldown = 1f;
    /// <summary>
    /// Half-width in degrees of the random spread around the 90 degree turn used for each
    /// candidate.
    /// </summary>
    public float dodgeTargetRandomAngle = 30f;

    private bool isDodging = false;
    private bool isDodgeOnCooldown = false;

    private float timeInDodge = 0f;
    private Vector3 dodgeStartPos = Vector3.zero;
    private Vector3 dodgeTargetPos = Vector3.zero;

    /// <summary>
    /// The parameter name is hashed once, so the SetBool calls avoid string lookups.
    /// </summary>
    private static int isTiredParamId = Animator.StringToHash("IsTired");

    public bool IsDodging {
        get { return isDodging; }
        set { isDodging = value; }
    }
    public bool IsDodgeOnCooldown {
        get { return isDodgeOnCooldown; }
        set { isDodgeOnCooldown = value; }
    }

    protected override void Update()
    {
        base.Update();

        // A dodge only advances while AI is on. Disabling AI mid-dodge leaves isDodging set and
        // timeInDodge frozen.
        if (IsAIEnabled) {
            if (isDodging) {
                ProcessDodging();
            }
        }
    }

    protected override void EnableAI()
    {
        base.EnableAI();

        if (GameManager.Instance != null && GameManager.Instance.Player != null && GameManager.Instance.Player.JetPackBasic != null && GameManager.Instance.Player.JetPackSuper != null) {
            // Removing before adding leaves exactly one subscription per event, however often
            // EnableAI runs. It only subscribes when both jetpacks exist.
            GameManager.Instance.Player.JetPackBasic.OnWeaponFiring -= JetPackBasic_OnWeaponFiring;
            GameManager.Instance.Player.JetPackBasic.OnWeaponFiring += JetPackBasic_OnWeaponFiring;

            GameManager.Instance.Player.JetPackSuper.OnWeaponFiring -= JetPackSuper_OnWeaponFiring;
            GameManager.Instance.Player.JetPackSuper.OnWeaponFiring += JetPackSuper_OnWeaponFiring;
        }

        // Cancels any pending cooldown coroutine, so the bot starts ready. The flags and
        // indicators below are reset to match.
        StopAllCoroutines();

        isDodging = isDodgeOnCooldown = false;
        if (animController != null) animController.SetBool(isTiredParamId, false);
        if (dodgeReadyObject != null) dodgeReadyObject.SetActive(true);
        if (dodgeNotReadyObject != null) dodgeNotReadyObject.SetActive(false);
    }

    protected override void DisableAI()
    {
        // Unsubscribes before base shutdown, so the jetpacks stop calling into a disabled bot.
        if (GameManager.Instance != null && GameManager.Instance.Player != null && GameManager.Instance.Player.JetPackBasic != null && GameManager.Instance.Player.JetPackSuper != null) {
            GameManager.Instance.Player.JetPackBasic.OnWeaponFiring -= JetPackBasic_OnWeaponFiring;
            GameManager.Instance.Player.JetPackSuper.OnWeaponFiring -= JetPackSuper_OnWeaponFiring;
        }

        base.DisableAI();
    }

    private void JetPackBasic_OnWeaponFiring(WeaponBase weapon) {
        StartDodging(weapon as JetPackBasic);
    }

    private void JetPackSuper_OnWeaponFiring(WeaponBase weapon) {
        StartDodging(weapon as JetPackBasic);
    }

    private void StartDodging(JetPackBasic jetPack) {
        // A firing during cooldown is ignored, not queued.
        if (isDodgeOnCooldown) return;

        // Maps the player's last swipe into a world-space dash direction.
        Vector3 playerMoveDir = GameManager.Instance.Player.CameraVolumeController.GetWorldMove(GameManager.Instance.Player.lastSwipeDirection).normalized;

        // Despite its name, this vector points from the player to the bot, and it is normalized
        // below.
        Vector3 vecToPlayer = Center - GameManager.Instance.Player.Center;
        float distToPlayer = vecToPlayer.magnitude;
        vecToPlayer /= distToPlayer;
        // Expected dash length is move time times velocity. For example, 0.5 s at 10 units/s gives
        // 5 units.
        float jetPackTravelDist = jetPack.FinalMoveTime * jetPack.FinalMoveVelocity;
        float angleToPlayer = Vector3.Angle(playerMoveDir, vecToPlayer);
        // Half-angle of the cone around the dash direction that counts as being in the path. It is
        // 20 degrees at 2 units or more. Closer in it grows: at distance 1 it is 20 + 30 + 20 =
        // 70, and at 0 it reaches 100.
        float angleBuffer = 20f;
        if (distToPlayer < 2f) {
            angleBuffer += (2f - distToPlayer) * 30f + 20f;
        }

        // The bot dodges only if the dash would reach it and it lies inside that cone.
        if (distToPlayer < jetPackTravelDist && angleToPlayer <= angleBuffer) {
            isDodging = true;
            MovementState = NPCMovementState.IDLE;
            ClearVelocity(false);
            // Axis perpendicular to both the dash direction and world up. Rotating about it keeps
            // the candidates in the vertical plane of the dash, so for a level dash they fall
            // above and below the line.
            Vector3 cross = Vector3.Cross(playerMoveDir, Vector3.up);
            dodgeStartPos = Center;
            // Each candidate turns the dash direction by about +90 or -90 degrees, with a random
            // spread. It is placed dodgeDistance from the bot and then clamped into the current
            // camera volume.
            float rot1 = Random.Range(90f - dodgeTargetRandomAngle, 90f + dodgeTargetRandomAngle);
            Vector3 cross1 = Quaternion.AngleAxis(rot1, cross) * playerMoveDir;
            Vector3 target1 = Center + cross1 * dodgeDistance;
            target1 = CameraVolumeController.GetAdjustedPosition(target1, CameraVolumeController.CurrentCameraVolume);
            float rot2 = -Random.Range(90f - dodgeTargetRandomAngle, 90f + dodgeTargetRandomAngle);
            Vector3 cross2 = Quaternion.AngleAxis(rot2, cross) * playerMoveDir;
            Vector3 target2 = Center + cross2 * dodgeDistance;
            target2 = CameraVolumeController.GetAdjustedPosition(target2, CameraVolumeController.CurrentCameraVolume);
            // Point where the dash is expected to end.
            Vector3 targetToward = GameManager.Instance.Player.Center + jetPackTravelDist * playerMoveDir;
            float dist1Sqr = (target1 - targetToward).sqrMagnitude;
            float dist2Sqr = (target2 - targetToward).sqrMagnitude;
            // Picks the candidate farther from the dash end. On a tie, target2 wins.
            if (dist1Sqr > dist2Sqr) {
                dodgeTargetPos = target1;
            } else {
                dodgeTargetPos = target2;
            }

            MoveToPoint(dodgeTargetPos, 1f, 1f, false, true, false, false);
            timeInDodge = 0f;
            MoveToMult = 1f;

            if (animController != null) animController.SetBool(isTiredParamId, true);
            if (dodgeReadyObject != null) dodgeReadyObject.SetActive(false);
            if (dodgeNotReadyObject != null) dodgeNotReadyObject.SetActive(true);
        }
    }

    private void ProcessDodging() {
        // Progress is the larger of the time fraction and the distance fraction, clamped to 0..1,
        // and speed falls linearly with it. For example, 0.3 s of 1 s with 1.5 of 3 units gives
        // max(0.3, 0.5) = 0.5, so MoveToMult is 0.5.
        float distTravelled = Vector3.Distance(dodgeStartPos, Center);
        float timePercent = timeInDodge / dodgeMaxDuration;
        float distPercent = distTravelled / dodgeDistance;
        float maxTimeOrDist = Mathf.Max(timePercent, distPercent);
        maxTimeOrDist = Mathf.Clamp(maxTimeOrDist, 0f, 1f);
        MoveToMult = 1f - maxTimeOrDist;
        
        // Time is added after the fractions are computed, so the first frame sees zero elapsed
        // time.
        timeInDodge += Time.deltaTime;
        // The dodge ends when distance covered is below half the time fraction (at 0.6 s of 1 s,
        // under 0.3 of the distance). It also ends when the time limit passes or the movement
        // state leaves APPROACH.
        if (distPercent < timePercent * 0.5f || timeInDodge >= dodgeMaxDuration || MovementState != NPCMovementState.APPROACH) {
            // Restores full speed before stopping, so the reduced multiplier does not carry over
            // into later moves.
            MoveToMult = 1f;
            isDodging = false;
            Stop();
            StartCoroutine(DoDodgeCooldown());
        }
    }

    private IEnumerator DoDodgeCooldown() {
        // WaitForSeconds uses scaled time, so the cooldown stretches or shrinks with
        // Time.timeScale.
        isDodgeOnCooldown = true;
        yield return new WaitForSeconds(dodgeCooldown);
        isDodgeOnCooldown = false;

        if (animController != null) animController.SetBool(isTiredParamId, false);
        if (dodgeReadyObject != null) dodgeReadyObject.SetActive(true);
        if (dodgeNotReadyObject != null) dodgeNotReadyObject.SetActive(false);
    }
}

namespace BehaviorDesigner.Runtime.Tasks {
    [TaskCategory("NPCController/AvoidBot")]
    public abstract class AvoidBotAction : NPCAction
    {
        /// <summary>
        /// The subclass action runs only after base success and only for an AvoidanceBotController.
        /// An Inactive result, or a controller of another type, becomes Success.
        /// </summary>
        public override TaskStatus OnUpdate() {
            TaskStatus taskStatus = base.OnUpdate();
            if (taskStatus != TaskStatus.Success) return taskStatus;

            TaskStatus customTaskStatus = TaskStatus.Inactive;
            AvoidanceBotController avoidBot = npcController as AvoidanceBotController;
            if (avoidBot != null) {
                customTaskStatus = ExecuteAction(avoidBot);
            }
            if (customTaskStatus != TaskStatus.Inactive) return customTaskStatus;
            return TaskStatus.Success;
        }

        public abstract TaskStatus ExecuteAction(AvoidanceBotController avoidBot);
    }

    [TaskCategory("NPCController/AvoidBot")]
    public class AvoidBotIsDodging : AvoidBotAction
    {
        public override TaskStatus ExecuteAction(AvoidanceBotController avoidBot) {
            if (!avoidBot.IsDodging)
                return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }

    [TaskCategory("NPCController/AvoidBot")]
    public class AvoidBotIsDodgeOnCooldown : AvoidBotAction
    {
        public override TaskStatus ExecuteAction(AvoidanceBotController avoidBot) {
            if (!avoidBot.IsDodgeOnCooldown)
                return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }
}
