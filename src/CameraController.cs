/*
 * Drives the main camera each frame from the active CameraVolume held by the
 * CameraVolumeController base. The volume's constraint type picks a view direction and rotation,
 * its zoom type picks a distance from zoomLevels, and a smoothed lead toward the player's velocity
 * is added. Each call that starts a transition (a volume change, ZoomCameraToOffset,
 * UnzoomCameraOffset, or the end of a camera animation) first records the camera's current local
 * offset, rig position and rotation. LateUpdate then eases from that recorded pose to the computed
 * goal over transitionTime. Shake, fog blending and the skybox update run after the pose is set,
 * and DoPlayerCameraAnim takes over the camera through freezeCamera.
 */
using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// Callback that LateUpdate runs once, when a zoom transition started by ZoomCameraToOffset reaches
/// its end.
/// </summary>
public delegate void OnCameraZoomComplete();

public class CameraController : CameraVolumeController
{
    /// <summary>
    /// Shape of the easing curve applied to transition progress in LateUpdate: SINE eases in and
    /// out, LINEAR uses the raw ratio of time left.
    /// </summary>
    public TransitionMethods transitionStyle = TransitionMethods.LINEAR;

    /// <summary>
    /// Camera distances indexed by (int)CameraVolume.cameraZoomType, so the entry order must follow
    /// that enum's seven values from SuperClose to SuperFar; Medium is index 3 and gives 6.3.
    /// </summary>
    public float[] zoomLevels = new float[] { 1.43f, 2.85f, 4.76f, 6.3f, 8.57f, 11.43f, 23.81f };
    /// <summary>
    /// Set from Camera.main in Init and reparented under this object, so every localPosition
    /// written here is an offset from this rig.
    /// </summary>
    protected Camera mainCamera;

    /// <summary>
    /// While true, LateUpdate returns at once and leaves position, rotation, shake and fog
    /// untouched; a camera animation holds it true for as long as it runs.
    /// </summary>
    public bool freezeCamera;

    public enum TransitionMethods { LINEAR, SINE }

    public SkyBoxController SkyBox { get; set; }
    /// <summary>
    /// Assigned in Awake, so when several controllers exist the one that woke last is the one
    /// returned.
    /// </summary>
    public static CameraController Instance { get; protected set; }
    /// <summary>
    /// When true, the constraint-corrected world position is turned back into an offset from this
    /// object before it is written to the camera's localPosition.
    /// </summary>
    public bool cameraInLocalSpace = true;

    /// <summary>
    /// When true, the camera rotation chases its goal each frame at rotationDamping per unscaled
    /// second instead of snapping to it.
    /// </summary>
    public bool smoothRotation = false;
    public float rotationDamping = 10f;
    public float leadSmoothTime = 1f;
    public float leadDistance = 1f;

    /// <summary>
    /// Current smoothed lead offset and the velocity SmoothDamp keeps between frames; both must
    /// persist across frames for the damping to work.
    /// </summary>
    protected Vector3 lastLeadBias = Vector3.zero;
    protected Vector3 lastLeadVelocity = Vector3.zero;
    /// <summary>
    /// Lateral, vertical and depth offset used while a zoom callback is pending, stored as x, y and
    /// z.
    /// </summary>
    protected Vector3 zoomOffset = Vector3.zero;

    private bool isShaking;
    /// <summary>
    /// Amount removed from shakeIntensity per scaled second; intensity 0.5 with decay 0.1 shakes
    /// for 5 seconds.
    /// </summary>
    private float shakeDecay;
    private float shakeIntensity;

    /// <summary>
    /// Height above this object's origin that the framing centres on before the zoom distance is
    /// added.
    /// </summary>
    private static Vector3 characterOffset = (Vector3.up * 0.75f);

    /// <summary>
    /// Camera local offset, rig position and camera rotation captured when a transition starts;
    /// LateUpdate blends from these toward the goal.
    /// </summary>
    protected Vector3 lastOffset;
    protected Vector3 lastPosition;
    protected Quaternion lastRotation;
    /// <summary>
    /// Seconds left in the current transition, counted down in LateUpdate with unscaled time so
    /// pausing time does not stall it.
    /// </summary>
    protected float transitionTime;
    /// <summary>
    /// Full length of the current transition. It divides transitionTime to give progress running
    /// from 1 down to 0, and every place that sets transitionTime sets this to the same value.
    /// </summary>
    protected float cameraTransitionTime;
    /// <summary>
    /// Multicast delegate; while it is non-null, LateUpdate places the camera by zoomOffset instead
    /// of the normal framing.
    /// </summary>
    protected OnCameraZoomComplete OnCameraZoomComplete;

    public Animator cameraAnimController;
    public Transform cameraAnimTarget;
    /// <summary>
    /// True while DoPlayerCameraAnim runs; PlayCameraAnim refuses to start another animation while
    /// it is set.
    /// </summary>
    protected bool cameraAnimActive;

    private void Awake()
    {
        Instance = this;
    }

    protected override void Start()
    {
        base.Start();
    }


    public override void Init()
    {
        // The camera is parented here before base.Init runs.
        mainCamera = Camera.main;
        mainCamera.transform.parent = transform;
        base.Init();
    }


    protected override void TransitionToNewCameraVolume(CameraVolume newCamVol)
    {
        // Captures the pose before the base switches volumes, so the new volume's framing eases in
        // from where the camera actually is.
        lastOffset = mainCamera.transform.localPosition;
        lastPosition = this.transform.position;
        lastRotation = mainCamera.transform.rotation;

        // Both counters get the new volume's time, which makes progress start at 1, the full old
        // pose.
        transitionTime = cameraTransitionTime = newCamVol.cameraTransitionTime;


        base.TransitionToNewCameraVolume(newCamVol);
    }


    public void ZoomCameraToOffset(float cameraZoomDistance, float cameraVerticalOffset, float cameraLateralOffset, float cameraZoomTime, OnCameraZoomComplete OnCameraZoomComplete)
    {
        //store camera camera transition data
        lastOffset = mainCamera.transform.localPosition;
        lastPosition = this.transform.position;
        lastRotation = mainCamera.transform.rotation;

        // Stored as lateral, vertical, depth to match the three axes LateUpdate builds the zoomed
        // position from.
        zoomOffset = new Vector3(cameraLateralOffset, cameraVerticalOffset, cameraZoomDistance);

        // Added rather than assigned, so repeated zoom calls before completion all fire together
        // when the zoom ends.
        this.OnCameraZoomComplete += OnCameraZoomComplete;

        transitionTime = cameraTransitionTime = cameraZoomTime;
    }


    public void UnzoomCameraOffset(float cameraZoomTime)
    {
        //store camera camera transition data
        lastOffset = mainCamera.transform.localPosition;
        lastPosition = this.transform.position;
        lastRotation = mainCamera.transform.rotation;

        transitionTime = cameraTransitionTime = cameraZoomTime;

        // Clearing the callback makes LateUpdate return to the normal framing, eased from the
        // zoomed pose captured just above.
        this.OnCameraZoomComplete = null;
    }


    private void LateUpdate()
    {
        // Nothing is updated until the base has chosen a volume.
        if (CurrentCameraVolume == null || freezeCamera)
            return;

        Vector3 dir = Vector3.right;
        Vector3 pos;
        Quaternion rot = Quaternion.identity;

        // Each constraint gives dir, the axis the camera sits along, and rot, a rotation looking
        // back along it; the volume's roll is applied on the axis that faces the view.
        switch(CurrentCameraVolume.cameraConstraintType)
        {
            case CameraVolume.CameraConstraintType.X_Plane :
            default :
                dir = Vector3.right;
                rot = Quaternion.Euler(0, CurrentCameraVolume.cameraConstraintInverted ? 90 : -90, CurrentCameraVolume.GetCameraRollInDegrees());
                break;

            case CameraVolume.CameraConstraintType.Z_Plane :
                dir = Vector3.forward;
                rot = Quaternion.Euler(0, CurrentCameraVolume.cameraConstraintInverted ? 0 : 180, CurrentCameraVolume.GetCameraRollInDegrees());
                break;

            case CameraVolume.CameraConstraintType.Y_Plane :
                dir = Vector3.up;
                // Looking straight down, so the roll is applied as yaw about the vertical axis.
                rot = Quaternion.Euler(90, CurrentCameraVolume.GetCameraRollInDegrees(), 0);
                break;

            case CameraVolume.CameraConstraintType.Cylinder :
                // For a cylinder the camera sits on the horizontal line from the alignment point
                // through this rig, so the view always faces that axis.
                dir = transform.position - CurrentCameraVolume.GetAlignmentPosition();
                dir.y = 0f;
                dir.Normalize();

                // Guards against the rig sitting on the axis itself, where the normalized
                // direction would be zero and LookRotation has no heading.
                if (dir.sqrMagnitude > 0.01f)
                {
                    rot = Quaternion.LookRotation(CurrentCameraVolume.cameraConstraintInverted ? dir : -dir, Vector3.up);
                }
                else
                {
                    rot = Quaternion.identity;
                }

                break;
        };

        float zoomLevel = zoomLevels[(int)CurrentCameraVolume.cameraZoomType];
        // Goal offset before lead and constraints: with Medium zoom on an X_Plane volume that is
        // not inverted, pos is (6.3, 0.75, 0).
        pos = characterOffset + (CurrentCameraVolume.cameraConstraintInverted ? -dir : dir) * zoomLevel;

        // The lead is only applied when a player exists; otherwise lastLeadBias keeps its last
        // value unchanged.
        if (GameManager.Instance != null && GameManager.Instance.Player != null)
        {
            Vector3 goalLeadBias = Vector3.zero;

            // Cylinder volumes get a zero goal, so any existing lead decays back to nothing.
            if (CurrentCameraVolume.cameraConstraintType != CameraVolume.CameraConstraintType.Cylinder)
            {
                // Velocity is clamped to length 1 first, so the lead never exceeds leadDistance
                // however fast the player moves.
                goalLeadBias = Vector3.ClampMagnitude(GameManager.Instance.Player.Velocity3D, 1f) * leadDistance;
            }

            lastLeadBias = Vector3.SmoothDamp(lastLeadBias, goalLeadBias, ref lastLeadVelocity, leadSmoothTime);
            pos += lastLeadBias;
        }

        if (CurrentCameraVolume.cameraConstraintType != CameraVolume.CameraConstraintType.Cylinder)
        {
            // The volume's edge correction works in world space, so pos is moved out to world
            // space, corrected, and optionally brought back.
            pos += transform.position;
            pos += CurrentCameraVolume.GetConstraintCorrection(pos);    //apply pan constraints

            if (cameraInLocalSpace)
            {
                //convert back from global space to local space
                pos -= transform.position;
            }
        }

        if (transitionTime > 0)
        {
            // While the loading screen reports the player not ready, the transition is ended at
            // once, giving progress 0 and the plain goal pose.
            if (LoadingScreenGame.Instance != null && !LoadingScreenGame.Instance.playerReady)
            {
                //keep camera at lastPos until player ready
                transitionTime = 0;
            }
            else
            {
                // Clamped at 0 so progress never goes negative; the 100-second cap bounds the
                // counter from above.
                transitionTime = Mathf.Clamp(transitionTime - Time.unscaledDeltaTime, 0f, 100f);
            }

            // A pending zoom replaces the framing with zoomOffset measured from the rig: x along
            // the world right vector returned by GetWorldMove, y straight up, and z along the view
            // axis.
            if (OnCameraZoomComplete != null)
            {
                //get world right vec at zoom point
                Vector3 worldRight = GetWorldMove(new Vector2(1, 0));

                pos = worldRight * zoomOffset.x +
                      new Vector3(0, 1, 0) * zoomOffset.y +
                      (CurrentCameraVolume.cameraConstraintInverted ? -dir : dir) * zoomOffset.z;

                // The callback fires on the frame the counter reaches zero and is then cleared, so
                // it runs exactly once.
                if (transitionTime <= 0)
                {
                    OnCameraZoomComplete();
                    OnCameraZoomComplete = null;
                }
            }

            // Progress runs from 1 at the start of the transition to 0 at its end, and is used
            // below as the weight of the old pose.
            float pct = transitionTime / cameraTransitionTime;
            if (transitionStyle == TransitionMethods.SINE)
            {
                // Cosine easing keeps the endpoints and slows both ends: 1 maps to 1, 0.5 to 0.5,
                // 0 to 0, and 0.25 to about 0.146.
                pct = (Mathf.Cos(Mathf.PI * pct) - 1f) * -0.5f;
            }

            // A cylinder blends around the alignment point in polar form, so the camera arcs
            // around the volume instead of cutting through it; other types blend position linearly
            // in the else branch below.
            if (CurrentCameraVolume.cameraConstraintType == CameraVolume.CameraConstraintType.Cylinder)
            {
                //slerp camera position
                float originalHeight = pos.y;
                // Both poses are expressed relative to the alignment point before conversion, so
                // the polar angles are measured about the same centre.
                Vector3 offset = transform.position - CurrentCameraVolume.GetAlignmentPosition();

                Vector2 goalPos = MathUtils.ConvertToPolar(pos + offset);
                Vector2 oldPos = MathUtils.ConvertToPolar(lastOffset + lastPosition - CurrentCameraVolume.GetAlignmentPosition());

                //try to have camera take the short way around the volume
                if (Mathf.Abs(goalPos.x - oldPos.x) > Mathf.PI)
                {
                    if (goalPos.x > oldPos.x)
                    {
                        goalPos.x = Mathf.Lerp(goalPos.x, oldPos.x + (Mathf.PI * 2), pct);
                    }
                    else
                    {
                        goalPos.x = Mathf.Lerp(goalPos.x + (Mathf.PI * 2), oldPos.x, pct);
                    }

                    // Brings the blended angle back under a full turn after the 2π shift.
                    if (goalPos.x > Mathf.PI * 2)
                    {
                        goalPos.x -= Mathf.PI * 2;
                    }
                }
                else
                {
                    goalPos.x = Mathf.Lerp(goalPos.x, oldPos.x, pct);
                }


                goalPos.y = Mathf.Lerp(goalPos.y, oldPos.y, pct);


                pos = MathUtils.ConvertFromPolar(goalPos) - offset;
                // Height is blended on its own from the unconverted goal height, so the vertical
                // motion stays linear while the horizontal motion arcs.
                pos.y = Mathf.Lerp(originalHeight, lastOffset.y, pct);
            }
            else
            {
                //lerp camera position
                pos = Vector3.Lerp(pos, lastOffset, pct);
            }

            //lerp camera rotation
            rot = Quaternion.Slerp(rot, lastRotation, pct);
        }


        // The interpolation weight is unscaled delta times damping; at 10 and 60 frames per second
        // it closes about a sixth of the gap each frame.
        if (smoothRotation)
        {
            mainCamera.transform.rotation = Quaternion.Slerp(mainCamera.transform.rotation, rot, Time.unscaledDeltaTime * rotationDamping);
        }
        else
        {
            mainCamera.transform.rotation = rot;
        }


        // Shake pauses while the game's time scale is zero, and the intensity decays with scaled
        // time.
        if (isShaking && TimeScaleManager.TimeScale > 0f)
        {
            //do camera shake
            mainCamera.transform.localPosition = pos + (UnityEngine.Random.insideUnitSphere * shakeIntensity);
            Quaternion camRot = mainCamera.transform.localRotation;
            // Each quaternion component is nudged by up to a fifth of the intensity on top of the
            // rotation set just above.
            camRot.x += UnityEngine.Random.Range(-shakeIntensity, shakeIntensity) * .2f;
            camRot.y += UnityEngine.Random.Range(-shakeIntensity, shakeIntensity) * .2f;
            camRot.z += UnityEngine.Random.Range(-shakeIntensity, shakeIntensity) * .2f;
            camRot.w += UnityEngine.Random.Range(-shakeIntensity, shakeIntensity) * .2f;
            mainCamera.transform.localRotation = camRot;
            shakeIntensity -= shakeDecay * Time.deltaTime;
            if (shakeIntensity <= 0)
            {
                isShaking = false;
            }
        }
        else
        {
            mainCamera.transform.localPosition = pos;
        }

        // Fog is forced to linear mode every frame, since only start and end distances are driven
        // here.
        RenderSettings.fogMode = FogMode.Linear;
        if (CurrentCameraVolume.useLighting)
        {
            if (CurrentCameraVolume.isLightOn)
            {
                // Lerp with rate times delta time closes a fixed share of the gap each frame; a
                // rate of 2 at 0.016 seconds moves 3.2 percent of the way toward the target.
                RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, CurrentCameraVolume.FogStart, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
                RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, CurrentCameraVolume.FogEnd, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
                RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, CurrentCameraVolume.FogColor, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
            }
            else
            {
                RenderSettings.fogStartDistance = Mathf.Lerp (RenderSettings.fogStartDistance, CurrentCameraVolume.LightOffStart, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
                RenderSettings.fogEndDistance = Mathf.Lerp (RenderSettings.fogEndDistance, CurrentCameraVolume.LightOffEnd, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
                RenderSettings.fogColor = Color.Lerp (RenderSettings.fogColor, CurrentCameraVolume.LightOffColor, CurrentCameraVolume.LightTransitionTime * Time.deltaTime);
            }
        }
        else
        {
            // Without volume lighting, the volume's own fog values are approached at its fog
            // transition rate.
            RenderSettings.fogStartDistance = Mathf.Lerp (RenderSettings.fogStartDistance, CurrentCameraVolume.FogStart, CurrentCameraVolume.FogTransitionTime * Time.deltaTime);
            RenderSettings.fogEndDistance = Mathf.Lerp (RenderSettings.fogEndDistance, CurrentCameraVolume.FogEnd, CurrentCameraVolume.FogTransitionTime * Time.deltaTime);
            RenderSettings.fogColor = Color.Lerp (RenderSettings.fogColor, CurrentCameraVolume.FogColor, CurrentCameraVolume.FogTransitionTime * Time.deltaTime);
        }

        if (SkyBox != null)
        {
            // Runs after the camera pose is final for this frame.
            SkyBox.PostCameraUpdate();
        }
    }


    public void Shake(float intensity, float decay = 0.1f)
    {
        shakeIntensity = intensity;
        shakeDecay = decay;

        isShaking = true;
    }


    public void PlayCameraAnim(string animState, float blendInTime, float blendOutTime)
    {
        // A request made while an animation runs is dropped, not queued.
        if (cameraAnimActive)
        {
            return;
        }

        StartCoroutine(DoPlayerCameraAnim(animState, blendInTime, blendOutTime));
    }


    /// <summary>
    /// Coroutine that hands the camera to an animated target and back. It freezes LateUpdate,
    /// blends the camera onto cameraAnimTarget, rides the target while the state plays, then
    /// releases the camera with a blendOutTime transition. It does nothing without an animator and
    /// controller; cameraAnimTarget is used without a null check.
    /// </summary>
    protected IEnumerator DoPlayerCameraAnim(string animState, float blendInTime, float blendOutTime)
    {
        if (cameraAnimController != null && cameraAnimController.runtimeAnimatorController != null)
        {
            cameraAnimActive = freezeCamera = true;

            // The requested state is compared to the animator's current state through this hash.
            int stateHash = Animator.StringToHash(animState);
            cameraAnimController.Play(stateHash);

            //wait for animator to transition
            yield return new WaitForEndOfFrame();
            // Play takes effect later, so the loop polls each frame until layer 0 reports the
            // requested state.
            while (true)
            {
                AnimatorStateInfo curAnimatorState = cameraAnimController.GetCurrentAnimatorStateInfo(0);
                if (curAnimatorState.fullPathHash == stateHash)
                {
                    break;
                }

                yield return null;
            }


            //move camera into anim state
            if (mainCamera != null)
            {
                Vector3 startPos = mainCamera.transform.position;
                Quaternion startRot = mainCamera.transform.rotation;

                float timer = 0f;
                // Moves the camera in world space from its start pose to the target over
                // blendInTime, clamping the final step so it ends exactly on the target; a
                // blendInTime of 0 skips the blend.
                while (timer < blendInTime)
                {
                    yield return null;

                    timer += Time.deltaTime;
                    if (timer > blendInTime)
                    {
                        timer = blendInTime;
                    }

                    float perc = timer / blendInTime;
                    mainCamera.transform.position = Vector3.Lerp(startPos, cameraAnimTarget.position, perc);
                    mainCamera.transform.rotation = Quaternion.Lerp(startRot, cameraAnimTarget.rotation, perc);
                }


                Transform oldParent = mainCamera.transform.parent;
                // Parented with world pose kept, so the camera follows the target as the animation
                // moves it.
                mainCamera.transform.SetParent(cameraAnimTarget, true);

                // Rides the target until layer 0 leaves the requested state.
                while (cameraAnimController.GetCurrentAnimatorStateInfo(0).fullPathHash == stateHash)
                {
                    yield return null;
                }

                mainCamera.transform.SetParent(oldParent, true);



                // Unfreezing and recording the pose here lets LateUpdate ease from wherever the
                // animation left the camera back to the normal framing over blendOutTime.
                cameraAnimActive = freezeCamera = false;

                //store camera camera transition data
                lastOffset = mainCamera.transform.localPosition;
                lastPosition = transform.position;
                lastRotation = mainCamera.transform.rotation;

                transitionTime = cameraTransitionTime = blendOutTime;
            }
        }
    }
}
