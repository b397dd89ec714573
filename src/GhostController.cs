/*
 * Replays a recorded run as a ghost character, driven by a NetMovement component on the same
 * object. Init wires up playback-end and game-state events and, when there is no PlayerController,
 * loads the character mesh and weapon in coroutines. While the game is RUNNING, each Update reads
 * the current recorded packet, drives the Animator from it, and moves the ghost toward the
 * interpolated recorded position, snapping forward when it falls too far behind. Once playback
 * ends, the ghost drops to nearby ground and plays a victory animation. At mission complete or
 * game over it destroys itself, unless the account is in replay mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GhostController : EntityController
{
    private const float MIN_TELEPORT_DISTANCE = 2.0f;   // Easier to manage then coupling with EntityController.MIN_TELEPORT_DISTANCE.
    /// <summary>
    /// Set in Init; Update does nothing while it is null.
    /// </summary>
    private NetMovement netMoves                        = null;

    /// <summary>
    /// The packet applied on the previous Update. It is compared by reference to detect a new
    /// packet, so one-shot animation triggers fire once per packet rather than every frame.
    /// </summary>
    private NetMovement.SavedMovementPacket currentPastPacket = null;

    public GhostStateIndicator stateIndicatorPrefab = null;
    protected GhostStateIndicator stateIndicatorInstance = null;

    override public float Gravity
    {
        // Scales standard gravity by the recorded multiplier, so a gravityMult of 2 gives -19.6.
        get { return -9.8f * netMoves.controllerVars.gravityMult; }
    }

    protected bool isFinished = false;
    /// <summary>
    /// Alternates dash clips. Consecutive dash starts in the same state play Dash 0, Dash 1, Dash 0
    /// and so on, and any state change restarts at Dash 0.
    /// </summary>
    protected int dashToggle = 0;

    /// <summary>
    /// Loads the recorded character prefab from bundles and parents its Animator under
    /// animControllerParent with zeroed local position and rotation. It then switches the skinned
    /// mesh material into ghost mode and spawns the weapon. If loading fails or the prefab has no
    /// Animator, nothing is created and no weapon spawns. animControllerParent must already exist,
    /// which Init ensures before starting this.
    /// </summary>
    public IEnumerator SpawnMesh()
    {
        Animator meshPrefab = null;


        BundleLoader bl = new BundleLoader();
        yield return StartCoroutine(bl.LoadAssetFromBundles(netMoves.controllerVars.charMeshName + ".prefab", 30f));

        if (bl.assetTransform != null)
        {
            meshPrefab = bl.assetTransform.GetComponent<Animator>();
        }

        if (meshPrefab != null)
        {
            Animator anim   = GameObject.Instantiate(meshPrefab) as Animator;
            if (anim != null)
            {
                anim.transform.parent           = animControllerParent.transform;
                anim.transform.localPosition    = Vector3.zero;
                anim.transform.localRotation    = Quaternion.identity;

                // Finish setting up the mesh
                animController  = anim;
                mesh = SceneUtils.GetComponentInChildren<SkinnedMeshRenderer>(anim).gameObject;

                // Renderer.material gives this renderer its own material instance, so the ghost
                // flag leaves the shared material unchanged.
                mesh.GetComponent<Renderer>().material.SetFloat("_GhostMode", 1.0f);


                yield return StartCoroutine(SpawnEquipped());
            }
        }
    }

    /// <summary>
    /// Spawns the recorded weaponId. Nothing happens if the id is unknown, the prefab fails to
    /// load, or the prefab has no EquipableJaltaria.
    /// </summary>
    private IEnumerator SpawnEquipped()
    {
        LootItem item   = LootItem.GetItemById(netMoves.controllerVars.weaponId);
        if (item != null)
        {
            item.LoadResource();
            yield return StartCoroutine(item.WaitForResource());

            if(item.prefabObj != null)
            {
                GameObject spawned = (GameObject)Instantiate(item.prefabObj);
                EquipableJaltaria equipable = spawned.GetComponent<EquipableJaltaria>();
                if (equipable != null)
                {
                    equipable.Init(item);
                    CharacterJaltaria.EquipWeapon(equipable, netMoves.controllerVars.charMeshName, this, true);
                }
            }
        }
    }

    override public void Init()
    {
        // Setup runs only on the first call, while base.Init runs on every call.
        if (!initialized)
        {
            netMoves    = GetComponent<NetMovement>();
            if (netMoves == null)
            {
                Debug.LogError("Ghost Controller can not find NetMovement component to drive it.");
            }
            else
            {
                // With a PlayerController on the same object, neither the parent object nor the
                // mesh is created here.
                PlayerController player = GetComponent<PlayerController>();
                if (player == null)
                {
                    if (animControllerParent == null)
                    {
                        animControllerParent = new GameObject("AnimControllerParent");
                        animControllerParent.transform.parent           = transform;
                        animControllerParent.transform.localPosition    = Vector3.zero;
                        animControllerParent.transform.localRotation    = Quaternion.identity;
                        animControllerParent.transform.localScale       = Vector3.one;
                    }

                    StartCoroutine(SpawnMesh());
                }

                // Subscribe to the end of playback
                isFinished = false;
                netMoves.onPlaybackEnded += OnPlaybackEnded;
            }

            if (GameManager.Instance != null)
            {
                // Removing the handler before adding it keeps this instance subscribed at most
                // once.
                GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
                GameManager.Instance.OnGameStateChanged += OnGameStateChanged;
            }

            // The indicator is created once and attached to the TARGET socket. Without a prefab,
            // no indicator is shown.
            if(stateIndicatorPrefab != null && stateIndicatorInstance == null)
            {
                stateIndicatorInstance = GameObject.Instantiate(stateIndicatorPrefab) as GhostStateIndicator;
                stateIndicatorInstance.Attach(gameObject, Socket.TARGET);
            }
        }

        base.Init();
    }

    private void OnPlaybackEnded()
    {
        isFinished = true;
    }

    private void OnGameStateChanged(GameManager.GameState oldState, GameManager.GameState newState)
    {
        // The start time is set only on the countdown-to-running transition of a fresh attempt.
        // After a revive (ReviveCount above zero) it is left unchanged, so playback carries on.
        if (oldState == GameManager.GameState.COUNTDOWN && newState == GameManager.GameState.RUNNING && GameManager.Instance.ReviveCount == 0)
        {
            // Capture of the game info doesn't begin until the player is running and attempting the race.
            if (netMoves != null)
            {
                netMoves.SetStartingTime();
            }
        }
        else if (newState == GameManager.GameState.MISSION_COMPLETE || newState == GameManager.GameState.GAME_OVER)
        {
            // For Archeology Trap, we want to keep the ghost around so it can spin around with the player.
            if (!AccountManager.Instance.ReplayMode)
            {
                // Unsubscribing before destroying leaves the GameManager holding no handler for a
                // destroyed object.
                if (GameManager.Instance != null)
                {
                    GameManager.Instance.OnGameStateChanged -= OnGameStateChanged;
                }
                GameObject.Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Hook called once per new packet, before the animation triggers, with the previous packet
    /// (null the first time) and the new one. It is empty here.
    /// </summary>
    virtual protected void NewPastPacket(NetMovement.SavedMovementPacket oldPacket, NetMovement.SavedMovementPacket newPacket)
    {
    }

    override protected void Update()
    {
        // Without a loaded recording, or when a GameManager exists and the state is not RUNNING,
        // the ghost stays frozen.
        if (netMoves == null || !netMoves.ValidFileIsLoaded() || (GameManager.Instance != null && GameManager.Instance.CurrentGameState != GameManager.GameState.RUNNING))
        {
            return;
        }


        // After playback ends, the recording is no longer followed. The ghost falls only while
        // airborne with WorldCollision ground within 10 units below; otherwise it stays where it
        // is.
        if (isFinished)
        {
            bool lastGroundedState = charController.isGrounded;
            if (!lastGroundedState)
            {
                // Bit mask for the single layer named WorldCollision, so the ray ignores every
                // other layer.
                int worldCollisionMask  = 1 << UnityEngine.LayerMask.NameToLayer("WorldCollision");
                if (Physics.Raycast(transform.position, -Vector3.up, 10.0f, worldCollisionMask))
                {
                    if (animControllerParent != null)
                    {
                        NetMovement.SavedMovementPacket psnap       = netMoves.GetLastValidPacket(Time.time);
                        CameraVolume cvsnap                         = netMoves.GetCachedCameraVolumeForPacket(psnap);
                        Vector2 right                               = new Vector2(1,0);

                        // Faces the world direction that screen-right maps to in the last packet's
                        // camera volume.
                        animControllerParent.transform.rotation      = Quaternion.LookRotation(CameraVolumeController.GetWorldMove(transform.position, right, 1.0f, cvsnap));
                    }

                    // Apply gravity
                    MoveController(-9.8f * Vector3.up * Time.deltaTime);

                    // lastGroundedState is always false here, so this plays Victory on the frame
                    // the fall first grounds the ghost.
                    if (!lastGroundedState && charController.isGrounded)
                    {
                        animController.Play("Victory");
                    }
                }
            }
        }
        else
        {
            // The camera volume cached for the packet is needed to turn the recorded 2D motion
            // into world directions.
            NetMovement.SavedMovementPacket pastPacket  = netMoves.GetLastValidPacket(Time.time);
            CameraVolume cv                             = netMoves.GetCachedCameraVolumeForPacket(pastPacket);


            // Animator parameters are driven only when both exist, but the position below is
            // updated either way.
            if (animController != null  && cv != null)
            {
                // Facing changes only with nonzero horizontal recorded velocity. A ghost standing
                // still or moving straight up or down keeps its last facing.
                if (animControllerParent != null && !Mathf.Approximately(pastPacket.velocity.x, 0))
                {
                    Vector2 flatHrzVelocity = new Vector2(pastPacket.velocity.x, 0);
                    animControllerParent.transform.rotation = Quaternion.LookRotation(CameraVolumeController.GetWorldMove(pastPacket.position, flatHrzVelocity, 1.0f, cv));
                }

                NetMovement.MovementState pastState = (NetMovement.MovementState)pastPacket.state;

                // Super jetpack is animated as a dash.
                bool isDashing          = pastState == NetMovement.MovementState.DASHING || pastState == NetMovement.MovementState.SUPERJETPACK;
                float landImpact        = 0;

                if(pastPacket != currentPastPacket)
                {
                    NewPastPacket(currentPastPacket, pastPacket);

                    // Dash clips start only on the first packet of a dash (timeInState 0).
                    // DashBlend is the angle from straight down divided by 180: straight down
                    // gives 0, horizontal 0.5 and straight up 1.
                    if (isDashing && pastPacket.timeInState == 0)
                    {
                        Vector3 right   = new Vector3(0, -1, 0);
                        float angle     = Vector3.Angle(right, pastPacket.velocity);

                        animController.SetFloat("DashBlend", angle / 180);
                        animController.SetFloat("SlideBlend", -1);

                        if(dashToggle == 0 || currentPastPacket == null || pastPacket.state != currentPastPacket.state)
                        {
                            animController.Play("Dash 0", 0, 0);

                            dashToggle = 1;
                        }
                        else
                        {
                            animController.Play("Dash 1", 0, 0);

                            dashToggle = dashToggle ^ 1;
                        }
                    }

                    // A slam that turns into falling with no upward velocity counts as a landing.
                    // landImpact resets to 0 every frame, so LandImpact is 1 for that one frame
                    // only.
                    if (currentPastPacket != null && currentPastPacket.state == (int)NetMovement.MovementState.SLAMMING && pastState == NetMovement.MovementState.FALLING && pastPacket.velocity.y <= Mathf.Epsilon)
                    {
                        landImpact = 1;
                        animController.SetFloat("SlideBlend", 0);
                    }

                    if (pastState == NetMovement.MovementState.WALL_SLIDING)
                    {
                        animController.SetFloat("SlideBlend", 0.333f);
                    }
                }

                animController.SetBool("IsDashing", isDashing);
                animController.SetBool("IsAttacking", false); //ghosts can't attack
                animController.SetBool("HasLanded", IsGrounded);
                animController.SetFloat("LandImpact", landImpact);
                animController.SetFloat("VelocityY", Velocity.y);
                animController.SetBool("IsCharged", false);
                animController.SetBool("TouchingWall", (pastState == NetMovement.MovementState.WALL_SLIDING) && !isDashing);
                animController.SetBool("TouchingVerticalHorizontalSurface", (pastState == NetMovement.MovementState.WALL_SLIDING));
            }

            // direction is the offset the CharacterController must cover to reach the interpolated
            // position.
            Vector3 updatedPosition = netMoves.InterpolateMovementFromNetMove(this, Time.time);
            if (charController != null)
            {
                Vector3 direction = updatedPosition - transform.position;
                float distSqr = direction.sqrMagnitude;

                // Beyond 2 units (squared, 4), the ghost snaps to the packet's position when that
                // is closer to the target, then moves only the rest. Example: ghost at x 0, target
                // x 5, packet x 4. distSqr is 25, which exceeds 4, and the packet is 1 unit from
                // the target, so the ghost is placed at 4 and moves 1.
                if (distSqr > MIN_TELEPORT_DISTANCE * MIN_TELEPORT_DISTANCE)
                {
                    // Interpolation is too far away and harsh. Just teleport to the last packet we know about.
                    Vector3 pastDirection = updatedPosition - pastPacket.position;
                    if (pastDirection.sqrMagnitude < distSqr)
                    {
                        direction = pastDirection;
                        transform.position = pastPacket.position;
                    }
                }

                MoveController(direction);
            }
            else
            {
                // Without a CharacterController, the position is set directly, with no collision.
                transform.position = updatedPosition;
            }

            // Remembered so the next Update can tell whether a new packet arrived.
            currentPastPacket = pastPacket;
        }
    }

    /// <summary>
    /// Returns the highest-priority camera volume whose collider bounds contain the point, or null
    /// if none does. Bounds are world-space axis-aligned boxes, so a rotated collider matches a
    /// larger area than its shape. On equal priority the first volume found wins, since only a
    /// strictly higher priority replaces it.
    /// </summary>
    public static CameraVolume GetCameraVolumeForPosition(Vector3 position)
    {
        CameraVolume volume = null;

        // Check for CameraVolume. Override if this entity is in a CameraVolumeTrigger
        foreach (CameraVolume vol in CameraVolumeController.allCameraVolumes)
        {
            if (vol.GetComponent<Collider>().bounds.Contains(position))
            {
                if (volume == null || vol.cameraPriority > volume.cameraPriority)
                {
                    volume = vol;
                }
            }
        }

        return volume;
    }

    public override void RemoveOverlay()
    {
        // no overlay
    }
}
