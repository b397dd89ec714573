/*
 * Boss controller that faces by horizontal velocity, turns toward an optional facing point after
 * resting on the ground, aims dashes, and runs a teleport dodge. The dodge cycle shares state
 * across coroutines: ProcessDodgeCooldown counts dodgeCooldownTimer down, pausing while any weapon
 * charges or fires, then sets dodgeReady and shows the ready fx. TriggerDodge consumes that
 * readiness, hides the boss, picks a destination with GetDodgeEndPos, reappears there and restarts
 * the cooldown. OnAnyWeaponStartFiring and OnAnyWeaponStopFiring adjust the same timer around
 * attacks. Init skips its setup when the spawn metadata is not a DarkJetSpawnMetaData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;

public class DarkJetController : BossController
{
    public WeaponBase superDashWeapon;
    /// <summary>
    /// Last dash aim point; dashVector is the normalized screen-space direction to it and is what
    /// Get2dRotationFromDirection turns into an angle.
    /// </summary>
    protected Vector3 dashTarget;    
    protected Vector2 dashVector;
    /// <summary>
    /// Seconds spent grounded and nearly still; reset to zero as soon as either condition stops
    /// holding.
    /// </summary>
    protected float timeOnGround;
    /// <summary>
    /// Optional point to face while resting; null turns off the re-facing in Update.
    /// lastFacingOrigin is the position at the last re-face, so re-facing happens once per resting
    /// spot.
    /// </summary>
    protected Vector3? targetFacingPoint;
    protected Vector3 lastFacingOrigin;

    /// <summary>
    /// Null when the spawn metadata is missing or of another type, because of the as cast.
    /// </summary>
    public DarkJetSpawnMetaData MySpawnMetaData { get { return spawnMetaData as DarkJetSpawnMetaData; } }

    public bool IsAnyWeaponFiring
    {
        get
        {
            // True if any non-null slot is charging up or firing; an empty or all-null slot array
            // gives false.
            for (int i = 0; i < weaponSlots.Length; i++)
            {
                if (weaponSlots[i] != null)
                {
                    if (weaponSlots[i].CurrentState == WeaponBase.WeaponState.CHARGE_UP || weaponSlots[i].CurrentState == WeaponBase.WeaponState.FIRING)
                        return true;
                }
            }
            return false;
        }
    }

    public override void Init()
    {
        base.Init();

        // Without dark jet metadata, the dash-hit subscription and the initial flip are both
        // skipped.
        if (MySpawnMetaData == null)
            return;

        // superDashWeapon must be assigned whenever the metadata is present; its damage event
        // drives the DashHit animation trigger.
        superDashWeapon.OnWeaponDamagedTarget += SuperDashHit;

        // Null's model is modeled backwards in the editor. If we're facing right (and by default we should be),
        // flip us.
        if (IsFacingRight)
            FlipDirection();
    }

    void SuperDashHit(StatCharacter weaponOwner, WeaponBase weapon, StatCharacter characterHit, int amount, Component damageSource)
    {
        if (animController != null)
            animController.SetTrigger("DashHit");
    }

    // Override the Update so we can manage facing left and right by using velocity
    protected override void Update()
    {
        base.Update();

        // Facing follows the sign of horizontal velocity; an x of exactly zero keeps the current
        // facing.
        if (Velocity.x < 0)
        {
            if (IsFacingRight)
                FlipDirection();
        }
        else if (Velocity.x > 0)
        {
            if (!IsFacingRight)
                FlipDirection();
        }

        // Still means squared speed at most 0.001, that is a speed under about 0.032.
        if (charController != null && IsGrounded && Velocity.sqrMagnitude <= 0.001f)
        {
            timeOnGround += Time.deltaTime;
            // Re-faces only after more than one second at rest and only when the position differs
            // from lastFacingOrigin, so a boss sitting in one spot turns toward the point once
            // rather than every frame.
            if (timeOnGround > 1 && targetFacingPoint != null && transform.position != lastFacingOrigin)
            {
                lastFacingOrigin = transform.position;
                FlipTowardsPoint(targetFacingPoint.Value);
            }
        }
        else
        {
            timeOnGround = 0;
        }
    }

    public void SetFacingPoint(Vector3 point)
    {
        targetFacingPoint = point;
        // Recording the origin here stops Update from repeating this flip until the boss has
        // moved.
        lastFacingOrigin = transform.position;
        FlipTowardsPoint(targetFacingPoint.Value);
    }

    public void ClearFacingPoint()
    {
        // Facing then follows velocity alone.
        targetFacingPoint = null;
    }

    public override float Get2dRotationFromDirection()
    {
        // Converts the unit dash direction to degrees: (1,0) gives 0, (0,1) gives -90, and for
        // (-1,0) the x<0 branch turns 0 into 180.
        float angle = -Mathf.Asin(dashVector.y);
        if (dashVector.x < 0f) angle = Mathf.PI - angle;

        return angle * Mathf.Rad2Deg;
    }

    public void GetSuperDashTarget(SharedVector3 location)
    {
        // With no combat target, the shared location and the dash direction are left unchanged.
        if (HasCombatTarget)
        {
            location.Value = CombatTarget.Center;
            SetDashTarget(CombatTarget.Center);
            location.Value = (dashTarget = CombatTarget.Center);

            dashVector = GetScreenMoveDir(dashTarget - Center).normalized;
        }
    }

    public void SetDashTarget(Vector3 target)
    {
        dashTarget = target;
        // The offset goes through GetScreenMoveDir before normalizing, so dashVector is a 2D
        // screen direction measured from Center, not a world vector.
        dashVector = GetScreenMoveDir(dashTarget - Center).normalized;
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        if (MySpawnMetaData != null)
        {
            Gizmos.color = Color.yellow;
            // Editor-only marker: the idle area target drawn as a yellow wire sphere of radius 1.
            Gizmos.DrawWireSphere(MySpawnMetaData.idleArea.TargetPosition, 1);
        }
    }

    public override int HandleSelfAttacked(StatWeapon.DamageTypes damageType, StatWeaponJaltaria.DamageElements damageElement, StatWeaponJaltaria.DamageClasses damageClass, int damage, StatCharacter damageSource)
    {
        return base.HandleSelfAttacked(damageType, damageElement, damageClass, damage, damageSource);
    }


    //-----------------------------------------
    // Dodge Logic
    //-----------------------------------------

    public float dodgeDuration = 3;
    /// <summary>
    /// dodgeDuration caps the hidden time; dodgeCooldown is the full recharge after a dodge, and
    /// dodgeCooldownPostAttack the shorter one used after firing while ready.
    /// </summary>
    public float dodgeCooldown = 5;
    public float dodgeCooldownPostAttack = 1;
    public float dodgeCooldownReductionOnHit = 1.25f;
    /// <summary>
    /// Radius band for the first search round in GetDodgeEndPos; minDodgeDistance also sets the
    /// clearance from avoided positions and the growth step between rounds.
    /// </summary>
    public float minDodgeDistance = 1;
    public float maxDodgeDistance = 2;

    // Dodge vfx
    public VfxManager dodgeReadyFx;
    public VfxManager dodgeActiveFx;
    public VfxManager dodgeDisappearFx;
    public VfxManager dodgeReappearFx;

    /// <summary>
    /// dodgeReady is set only when a cooldown finishes and cleared by a dodge or an attack;
    /// dodgeActive is true only while the boss is hidden.
    /// </summary>
    protected bool dodgeReady = false;
    protected bool dodgeActive = false;
    protected VfxManager dodgeReadyFxInst;
    protected VfxManager dodgeActiveFxInst;
    /// <summary>
    /// One field shared by every cooldown coroutine, so OnAnyWeaponStopFiring can lengthen a
    /// running countdown.
    /// </summary>
    protected float dodgeCooldownTimer = 0;
    protected bool wasAnyWeaponFiring = false;

    /// <summary>
    /// Coroutine for one dodge; MySpawnMetaData must be set, since GetDodgeEndPos reads its
    /// dodgeArea. It ends by starting a full cooldown, which later sets dodgeReady again.
    /// </summary>
    protected IEnumerator TriggerDodge(Vector3 sourcePos)
    {
        // Build positions to avoid during the dodge trajectory
        List<Vector3> avoidPositions = new List<Vector3>();

        // Avoid positions are captured once at dodge start; when any are added, avoidPositions[0]
        // is the player center.
        if (GameManager.Instance != null && GameManager.Instance.Player != null)
        {
            // Try to avoid where the player is
            avoidPositions.Add(GameManager.Instance.Player.Center);

            // If the player is using their jet pack, try to avoid where they'll going over the next second.
            JetPackBasic jetPack = null;
            if (GameManager.Instance.Player.JetPackBasic.IsBusyFiring)
                jetPack = GameManager.Instance.Player.JetPackBasic;
            else if (GameManager.Instance.Player.JetPackSuper.IsBusyFiring)
                jetPack = GameManager.Instance.Player.JetPackSuper;

            if (jetPack != null)
            {
                Vector3 worldSwipeDir = GameManager.Instance.Player.CameraVolumeController.GetWorldMove(GameManager.Instance.Player.lastSwipeDirection, 1).normalized;
                // Example: FinalMoveTime 0.5 and FinalMoveVelocity 10 give dashDist 5, adding
                // points 2.5 and 5 units from the player along the swipe direction.
                float dashDist = jetPack.FinalMoveTime * jetPack.FinalMoveVelocity;
                avoidPositions.Add(avoidPositions[0] + worldSwipeDir * dashDist * .5f);
                avoidPositions.Add(avoidPositions[0] + worldSwipeDir * dashDist);
            }

        }

        // Readiness is spent at once, before any waiting.
        dodgeReady = false;
        HideDodgeReadyFx();

        // Acquire final dodge position
        Vector3 dodgeStartPos = Center;
        // The destination is fixed from the start position before the boss hides, using the player
        // positions gathered above.
        Vector3 dodgeEndPos = GetDodgeEndPos(dodgeStartPos, avoidPositions, minDodgeDistance, maxDodgeDistance);

        // Run a dodge
        CharacterController.enabled = false;
        // The death mesh renderer is skipped here and on reappearing, so its enabled state is left
        // as it was.
        foreach (Renderer childRenderer in childRenderers)
        {
            if (childRenderer != deathMeshRenderer)
                childRenderer.enabled = false;
        }
        // The behavior tree and weapons are stopped so the hidden boss does not act; any weapon
        // starting to charge or fire during the wait ends the dodge early.
        behaviorTree.DisableBehavior(false);
        for (int w = 0; w < weaponSlots.Length; w++)
            if (weaponSlots[w] != null) weaponSlots[w].Interrupt(false);
        if (dodgeDisappearFx != null)
        {
            Transform dodgeDisappearFxInst = EntityController.FxPool.Spawn(dodgeDisappearFx.transform, dodgeStartPos, default(Quaternion));
            VfxManager dodgeDisappearFxMgr = dodgeDisappearFxInst.GetComponent<VfxManager>();
            dodgeDisappearFxMgr.StartFx(0, EntityController.FxPool.transform, EntityController.FxPool);
        }
        if (attachedHealthBar != null)
            attachedHealthBar.gameObject.SetActive(false);
        dodgeActive = true;

        ShowDodgeActiveFx();

        // Wait for the dodge duration, or until one of our weapons is firing
        for (float timer = dodgeDuration; timer > 0 && !IsAnyWeaponFiring; timer -= Time.deltaTime)
            yield return null;

        // The wait counts scaled Time.deltaTime, unlike the cooldown, so a lower time scale
        // lengthens the hidden phase.
        HideDodgeActiveFx();

        dodgeActive = false;
        // The teleport happens while the CharacterController is still disabled; it is re-enabled
        // only after the move.
        transform.position = dodgeEndPos;
        if (dodgeReappearFx != null)
        {
            Transform dodgeReappearFxInst = EntityController.FxPool.Spawn(dodgeReappearFx.transform, dodgeEndPos, default(Quaternion));
            VfxManager dodgeReappearFxMgr = dodgeReappearFxInst.GetComponent<VfxManager>();
            dodgeReappearFxMgr.StartFx(0, EntityController.FxPool.transform, EntityController.FxPool);
        }

        behaviorTree.EnableBehavior();
        CharacterController.enabled = true;
        foreach (Renderer childRenderer in childRenderers)
        {
            if (childRenderer != deathMeshRenderer)
                childRenderer.enabled = true;
        }
        // Replaces any pre-dodge velocity with a tenth of Gravity along the up axis.
        Velocity = Gravity * Vector2.up * .1f;
        if (attachedHealthBar != null)
            attachedHealthBar.gameObject.SetActive(true);

        // Idle is forced only when a default animator state is configured.
        if (defaultAnimatorState.Length > 0 && animController != null)
            animController.Play("Idle");

        // Full cooldown, counted in unscaled time and paused while weapons fire.
        StartCoroutine(ProcessDodgeCooldown(dodgeCooldown));
    }

    /// <summary>
    /// Each round asks dodgeArea for up to 10 positions within a cube of half-size maxDist around
    /// the start, taking the first whose distance from the start lies between minDist and maxDist
    /// and that is at least minDodgeDistance from every avoid position. If a round fails, both
    /// limits grow by minDodgeDistance/2 and it recurses, up to callDepth 6 (seven rounds); after
    /// that the boss stays at its start. With defaults 1 and 2 the bands are [1,2], [1.5,2.5], up
    /// to [4,5].
    /// </summary>
    protected Vector3 GetDodgeEndPos(Vector3 dodgeStartPos, List<Vector3> avoidPositions, float minDist, float maxDist, int callDepth = 0)
    {
        // Find closest avoid position
        float avoidMinDistSq = minDist * minDist;
        float avoidMaxDistSq = maxDist * maxDist;
        float avoidMinCharDistSq = minDodgeDistance * minDodgeDistance;

        Bounds navBounds = new Bounds(dodgeStartPos, Vector3.zero);
        navBounds.Expand(maxDist * 2);

        for (int i = 0; i < 10; i++)
        {
            bool foundGoodDest = false;
            Vector3 navDest = MySpawnMetaData.dodgeArea.AcquireNewTargetPositionWithinBounds(navBounds);

            // Use this dest if the distance is directly away from the dodge pos, which prevents the dodge from feeling too short
            float distSq = (navDest - dodgeStartPos).sqrMagnitude;
            if (distSq >= avoidMinDistSq && distSq <= avoidMaxDistSq)
            {
                foundGoodDest = true;

                // Ignore positions too close to the avoid positions
                for (int d = 0; d < avoidPositions.Count; d++)
                {
                    distSq = (navDest - avoidPositions[d]).sqrMagnitude;
                    // Clearance uses minDodgeDistance, not the widened minDist, so it stays fixed
                    // across rounds.
                    if (distSq < avoidMinCharDistSq)
                    {
                        foundGoodDest = false;
                        break;
                    }
                }
            }

            if (foundGoodDest)
                return navDest;
        }

        if (callDepth < 6)
            return GetDodgeEndPos(dodgeStartPos, avoidPositions, minDist + (minDodgeDistance / 2), maxDist + (minDodgeDistance / 2), callDepth + 1);
        else
            return dodgeStartPos;
    }

    /// <summary>
    /// Counts dodgeCooldownTimer down from time, then marks the dodge ready and shows the ready fx.
    /// </summary>
    protected IEnumerator ProcessDodgeCooldown(float time)
    {
        dodgeCooldownTimer = time;
        // A time of zero or less skips the loop and makes the dodge ready at once.
        while (dodgeCooldownTimer > 0)
        {
            yield return null;
            // Unscaled time keeps the cooldown independent of time scale, and the countdown
            // freezes while any weapon charges or fires.
            if (!IsAnyWeaponFiring)
                dodgeCooldownTimer -= Time.unscaledDeltaTime;
        }
        dodgeReady = true;
        ShowDodgeReadyFx();
    }

    protected void ShowDodgeReadyFx()
    {
        // Hiding first keeps at most one tracked ready fx; the new one is parented to the CENTER
        // socket.
        HideDodgeReadyFx();
        if (dodgeReadyFx != null)
        {
            Transform reticleInst = EntityController.FxPool.SpawnWithParent(dodgeReadyFx.transform, SceneUtils.GetSocket(transform, Socket.CENTER));
            dodgeReadyFxInst = reticleInst.GetComponent<VfxManager>();
            dodgeReadyFxInst.StartFx(0, transform, EntityController.FxPool);
        }
    }

    protected void HideDodgeReadyFx()
    {
        if (dodgeReadyFxInst != null)
        {
            dodgeReadyFxInst.EndFx(false);
            // Clearing the reference makes repeated hides harmless.
            dodgeReadyFxInst = null;
        }
    }

    protected void ShowDodgeActiveFx()
    {
        // Same pattern as the ready fx, for the fx shown while hidden.
        HideDodgeActiveFx();
        if (dodgeActiveFx != null)
        {
            Transform reticleInst = EntityController.FxPool.SpawnWithParent(dodgeActiveFx.transform, SceneUtils.GetSocket(transform, Socket.CENTER));
            dodgeActiveFxInst = reticleInst.GetComponent<VfxManager>();
            dodgeActiveFxInst.StartFx(0, transform, EntityController.FxPool);
        }
    }

    protected void HideDodgeActiveFx()
    {
        if (dodgeActiveFxInst != null)
        {
            dodgeActiveFxInst.EndFx(false);
            dodgeActiveFxInst = null;
        }
    }

    protected void OnAnyWeaponStartFiring()
    {
        // Attacking while the dodge is ready spends the readiness and restarts the shorter
        // post-attack cooldown instead of dodging.
        if (dodgeReady)
        {
            dodgeReady = false;
            dodgeActive = false;
            HideDodgeReadyFx();
            StartCoroutine(ProcessDodgeCooldown(dodgeCooldownPostAttack));
        }
    }

    protected void OnAnyWeaponStopFiring()
    {
        // Tops a running countdown up to dodgeCooldownPostAttack; with 1, a remaining 0.4 becomes
        // 1, while 3 stays 3 and a finished 0 stays 0.
        if (dodgeCooldownTimer > 0 && dodgeCooldownTimer < dodgeCooldownPostAttack)
            dodgeCooldownTimer = dodgeCooldownPostAttack;
    }
}
