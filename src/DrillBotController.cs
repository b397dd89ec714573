using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class DrillBotController : NPCController
{
    public VfxManager launchFxPrefab;
    public VfxManager catchFxPrefab;
    public VfxManager drillFxPrefab;

    public Transform drillFxParent;
    protected VfxManager drillFxInst;
    public Transform drillFrontAnchor;
    public Transform drillBackAnchor;

    public float launchDelay;
    public float launchDuration = 2f;

    public float catchDuration = 2f;

    protected bool launchingStarted;
    protected bool launchingFinished;

    protected bool catchingStarted;
    protected bool catchingFinished;

    protected int nodeSetIndex;
    protected bool loopNodes;
    protected DrillBotBaseController activeBase;
    protected CharacterPosture preStunPosture;
    protected float drillLength = 1f;

    // Short hand for getting the bot's spawning meta data.
    public DrillBotSpawnMetaData MySpawnMetaData { get { return spawnMetaData as DrillBotSpawnMetaData; } }

    /// <summary>
    /// Determines if the index being used to get the current node info is valid.
    /// </summary>
    public bool IsNodeSetIndexValid { get { return MySpawnMetaData != null && nodeSetIndex < MySpawnMetaData.baseNodes.Length; } }

    public float DrillLength { get { return drillLength; } }

    public override float DeltaMovementTime
    {
        get
        {
            // Any positive stun count freezes movement by reporting zero movement time. With no
            // Stats the base value is used.
            if (Stats != null && Stats.stunCounter.IntValue > 0)
            {
                return 0f;
            }

            return base.DeltaMovementTime;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Calculate length of drill ot determine whether the bot has passed the catching cradle
        if (drillFrontAnchor != null && drillBackAnchor != null)
        {
            // Stays at 1 when either anchor is unassigned.
            drillLength = Vector3.Distance(drillFrontAnchor.transform.position, drillBackAnchor.transform.position);
        }
    }

    /// <summary>
    /// Restarts at the first node set. The start lookups read nodeSetIndex, so it is reset before
    /// them. With no start base, position and rotation are left as they are.
    /// </summary>
    public override void Init()
    {
        base.Init();

        // Do nothing if there is no spawn meta data.
        if (MySpawnMetaData == null)
        {
            return;
        }

        // First, clean up any initial problems with the self position vs the first nodes.
        nodeSetIndex = 0;

        // Set initial position & rotation.
        transform.position = GetCurrentStartLocation();
        transform.rotation = GetCurrentStartRotation();

        // Clean up an existing fx.
        if (drillFxInst != null)
        {
            drillFxInst.EndFx(false);
            drillFxInst = null;
        }
    }

    /// <summary>
    /// Besides the launch and catch checks, this also waits until the mover is Idle, so the bot is
    /// not disabled mid-move.
    /// </summary>
    protected override bool IsReadyToDisable()
    {
        // If the drillbot is going through the launch or catch sequence and already started but hasn't finished, don't reset drill bot yet.
        if ((launchingStarted && !launchingFinished) || 
            (catchingStarted && !catchingFinished) ||
            MovementState != NPCMovementState.IDLE)
        {
            return false;
        }

        return base.IsReadyToDisable();
    }

    /// <summary>
    /// Wrap around methods.
    /// After enabling try setting the position and rotation again in case animations and things set a bad transform.
    /// Need to reset state flags as well.
    /// </summary>
    protected override void EnableAI()
    {
        base.EnableAI();

        // Reset position and rotation.
        transform.position = GetCurrentStartLocation();
        transform.rotation = GetCurrentStartRotation();

        launchingStarted = false;
        launchingFinished = false;
        catchingStarted = false;
        catchingFinished = false;
    }

    /// <summary>
    /// Just reset some runtime flags.
    /// </summary>
    protected override void ResetRuntime()
    {
        base.ResetRuntime();

        launchingStarted = false;
        launchingFinished = false;
        catchingStarted = false;
        catchingFinished = false;
    }
     
    #region Behavior Actions

    /// <summary>
    /// Sets the given shared vector to the location to fire to.
    /// </summary>
    /// <param name="fireToLocation"></param>
    public void GetFireToLocation(SharedVector3 fireToLocation)
    {
        // If the node index is valid, then sent the location of the current catching base.
        if (IsNodeSetIndexValid)
        {
            // Aims at the end base's own position.
            fireToLocation.Value = GetCurrentEndLocation();
        }
        // Otherwise, just fire wherever we are.
        else
        {
            fireToLocation.Value = transform.position;
        }
    }

    /// <summary>
    /// Goes to the next start location.
    /// Updates the shared parameters for the next start locaiton and rotation.
    /// </summary>
    /// <param name="startLocation"></param>
    /// <param name="startRotation"></param>
    public bool GetNextStartLocation(SharedVector3 startLocation, SharedQuaternion startRotation)
    {
        if (GoToNextNodeSetIndex())
        {
            startLocation.Value = GetCurrentStartLocation();
            startRotation.Value = GetCurrentStartRotation();
            return true;
        }

        // On failure the shared values hold the bot's current transform, so the tree never keeps
        // the previous target.
        startLocation.Value = transform.position;
        startRotation.Value = transform.rotation;

        return false;
    }
    #endregion

    #region Current Base Nodes Utilities

    public DrillBotBaseController GetCurrentStartBase()
    {
        if (IsNodeSetIndexValid)
        {
            DrillBotBaseController retBase = MySpawnMetaData.GetBaseAtNavPoint(MySpawnMetaData.baseNodes[nodeSetIndex].start);
            if(retBase != null)
            {
                return retBase;
            }
        }

        return null;
    }

    public DrillBotBaseController GetCurrentEndBase()
    {
        if (IsNodeSetIndexValid)
        {
            DrillBotBaseController retBase = MySpawnMetaData.GetBaseAtNavPoint(MySpawnMetaData.baseNodes[nodeSetIndex].end);
            if(retBase != null)
            {
                return retBase;
            }
        }

        return null;
    }

    public Vector3 GetCurrentStartLocation()
    {
        DrillBotBaseController retBase = GetCurrentStartBase();
        if (retBase != null)
        {
            // The launch point is the base's interaction start for this bot, while
            // GetCurrentEndLocation uses the end base's own position.
            return retBase.GetLaunchInteractionStart(this);
        }

        return transform.position;
    }

    public Quaternion GetCurrentStartRotation()
    {
        DrillBotBaseController retBase = GetCurrentStartBase();
        if (retBase != null)
        {
            return retBase.transform.rotation;
        }

        return transform.rotation;
    }

    public Vector3 GetCurrentEndLocation()
    {
        DrillBotBaseController retBase = GetCurrentEndBase();
        if (retBase != null)
        {
            return retBase.transform.position;
        }

        return transform.position;
    }
    #endregion

    #region Control Methods
    public override void ApplySpawnParams(List<BotSpawnParam> spawnParams)
    {
        // Determines that the bot loops between nodes when given to it via the BotSpawnParam component.
        loopNodes = BotSpawnParam.FindSpawnParam("LoopNodes", false, spawnParams);
        base.ApplySpawnParams(spawnParams);
    }

    public virtual bool GoToNextNodeSetIndex()
    {
        // With loopNodes the index wraps: with 3 node sets, 2 becomes 3 and then 0. Without it the
        // index runs past the end and IsNodeSetIndexValid stays false, so start and end lookups
        // fall back to the bot's own transform.
        nodeSetIndex++;
        if (loopNodes && nodeSetIndex >= MySpawnMetaData.baseNodes.Length)
        {
            nodeSetIndex = 0;
        }

        return IsNodeSetIndexValid;
    }
    #endregion

    #region Launch Methods
    /// <summary>
    /// Polled by the tree each tick. The first call starts ProcessLaunching and returns false, and
    /// calls made while it runs also return false. The first call after it finishes clears both
    /// flags and returns true once, so the call after that starts a fresh launch.
    /// </summary>
    public bool DoLaunch()
    {
        if (!launchingStarted)
        {
            StartCoroutine(ProcessLaunching());
        }
        else if (launchingFinished)
        {
            launchingStarted = launchingFinished = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// launchingStarted is set before the first yield, and StartCoroutine runs the body up to that
    /// yield at once, so the flag is already true when DoLaunch returns. With no start base nothing
    /// yields, and launchingFinished is also true by then.
    /// </summary>
    protected IEnumerator ProcessLaunching()
    {
        if (launchingStarted) { yield break; }

        // If we have the launch prefab, use it!
        if (drillFxPrefab != null)
        {
            // Parented to drillFxParent, or to the bot itself when that is unassigned.
            Transform fx = EntityController.FxPool.SpawnWithParent(drillFxPrefab.transform, drillFxParent != null ? drillFxParent : transform);
            drillFxInst = fx.GetComponent<VfxManager>();
            drillFxInst.StartFx(0f, drillFxParent != null ? drillFxParent : transform, EntityController.FxPool);
        }

        // Do trigger state stuff.
        launchingStarted = true;
        TriggerState ts = GetComponentInChildren<TriggerState>();
        if (ts != null)
        {
            ts.triggerEnabled = true;
        }

        // We need to absolutely interact with the base.
        activeBase = GetCurrentStartBase();
        if (activeBase != null)
        {
            yield return activeBase.StartCoroutine(activeBase.DoInteraction(this, DrillBotBaseInteractionType.Launch));
        }

        activeBase = null;

        launchingFinished = true;
    }
    #endregion

    #region Catch Methods
    /// <summary>
    /// Mimics the DoLaunch function.
    /// </summary>
    public bool DoCatch()
    {
        if (!catchingStarted)
        {
            StartCoroutine(ProcessCatching());
        }
        else if (catchingFinished)
        {
            catchingStarted = catchingFinished = false;
            return true;
        }

        return false;
    }

    protected IEnumerator ProcessCatching()
    {
        if (catchingStarted) { yield break; }

        catchingStarted = true;

        // We need to absolutely interact with the base.
        activeBase = GetCurrentEndBase();
        if (activeBase != null)
        {
            yield return activeBase.StartCoroutine(activeBase.DoInteraction(this, DrillBotBaseInteractionType.Catch));
        }
        
        activeBase = null;

        // Do trigger state stuff.
        TriggerState ts = GetComponentInChildren<TriggerState>();
        // The TriggerState switched on at launch is only switched off after the catch interaction
        // has ended.
        if (ts != null)
        {
            ts.triggerEnabled = false;
        }

        catchingFinished = true;

        // Drill fx started in ProcessLaunching ends here, after catchingFinished is set.
        if (drillFxInst != null)
        {
            drillFxInst.EndFx(false);
            drillFxInst = null;
        }
    }
    #endregion

    #region Hits & Death Method Wrapper
    protected override void OnStunChanged(int delta, int newValue, int maxValue)
    {
        if (isAIEnabled && behaviorTree != null)
        {
            // A value at or below zero restores the posture saved when the count went positive.
            // Stun changes are ignored while AI is disabled or there is no behaviour tree.
            if (newValue <= 0)
            {
                TransitionToPosture(preStunPosture);
            }
            else
            {
                if (Posture != CharacterPosture.STUNNED)
                {
                    preStunPosture = Posture;
                }
                TransitionToPosture(CharacterPosture.STUNNED);
                if(animController != null)
                {
                    animController.SetTrigger("Stunned");
                }
            }
        }
    }

    /// <summary>
    /// Call the stop coroutines method.
    /// </summary>
    protected override void Died()
    {
        // Aborts the base interaction and ends the drill fx before the base death handling runs.
        CleanUpFxAndInteraction();
        base.Died();
    }

    /// <summary>
    /// Wrapped method to end fx before stopping coroutines.
    /// </summary>
    public override void StopAllCoroutines()
    {
        // Ends the fx and aborts the base interaction first, because stopping the coroutines
        // leaves ProcessLaunching or ProcessCatching unfinished and their own clean-up never runs.
        CleanUpFxAndInteraction();
        base.StopAllCoroutines();
    }

    protected void CleanUpFxAndInteraction()
    {
        if (activeBase != null)
        {
            activeBase.AbortInteraction();
        }

        if (drillFxInst != null)
        {
            drillFxInst.EndFx(false);
            drillFxInst = null;
        }
    }
    #endregion
}
