/*
 * Drill base that moves an anchor along its forward axis to carry an attached drill bot in or out.
 * DoInteraction owns an interaction: it records the bot, spawns fx, and each frame lerps
 * drillAnchor while UpdateDrillBotAttachment snaps the bot's front anchor onto it.
 * AbortInteraction and Explode end an interaction early by clearing isInteracting and
 * targetDrillBot, which DoInteraction's loop and the attachment step both check.
 */
using System.Collections;
using UnityEngine;

public class DrillBotBaseController : Spawnable
{
    // When using drill bot on a drill base, delay start to make the drill cone look more like it's "starting" while retracted in the back
    protected const float interactionDistancePaddingMult = .1f;

    public Transform drillAnchor;
    public Transform fxLocation;

    protected VfxManager interactFxInst;

    protected bool isInteracting = false;
    protected DrillBotController targetDrillBot;

    //-----------------------------------------
    // Properties
    //-----------------------------------------

    public bool IsInteracting { get { return isInteracting; } }
    /// <summary>
    /// Falls back to the base's own transform when no fx location is assigned.
    /// </summary>
    public Transform FxLocation { get { if (fxLocation != null) { return fxLocation; } else { return transform; } } }

    //-----------------------------------------
    // Public Methods
    //-----------------------------------------

    public void AbortInteraction()
    {
        isInteracting = false;
        targetDrillBot = null;

        if (interactFxInst != null)
        {
            interactFxInst.EndFx(false);
            interactFxInst = null;
        }
    }

    /// <summary>
    /// Launch starts slightly behind the base: with DrillLength 2 the start is 0.2 units back along
    /// forward and the end is 2 units forward.
    /// </summary>
    public Vector3 GetLaunchInteractionStart(DrillBotController drillBot)
    {
        return transform.position - (transform.forward * drillBot.DrillLength * interactionDistancePaddingMult);
    }

    public Vector3 GetLaunchInteractionEnd(DrillBotController drillBot)
    {
        return transform.position + (transform.forward * drillBot.DrillLength);
    }

    public Vector3 GetCatchInteractionStart(DrillBotController drillBot)
    {
        return transform.position;
    }

    /// <summary>
    /// Catch runs from the base position to 1.1 drill lengths behind it, 2.2 units for DrillLength
    /// 2.
    /// </summary>
    public Vector3 GetCatchInteractionEnd(DrillBotController drillBot)
    {
        return transform.position - (transform.forward * drillBot.DrillLength * 1.1f);
    }

    public IEnumerator DoInteraction(DrillBotController drillBot, DrillBotBaseInteractionType interactionType)
    {
        // A second call while busy ends at once without changing the current interaction.
        if (isInteracting)
            yield break;

        isInteracting = true;
        targetDrillBot = drillBot;

        // Gather data from interaction type
        Vector3 interactionStart = transform.position;
        Vector3 interactionEnd = transform.position;

        VfxManager interactionFxPrefab = null;
        float interactionDelay = 0;
        // These defaults stay for an unlisted interaction type: no fx, no delay, two seconds, and
        // start equal to end, so the anchor does not move.
        float interactionDuration = 2;

        switch (interactionType)
        {
            case DrillBotBaseInteractionType.Launch:
                interactionFxPrefab = targetDrillBot.launchFxPrefab;
                interactionDelay = targetDrillBot.launchDelay;
                interactionDuration = targetDrillBot.launchDuration;
                interactionStart = GetLaunchInteractionStart(drillBot);
                interactionEnd = GetLaunchInteractionEnd(drillBot);
                targetDrillBot.transform.rotation = transform.rotation;
                break;
            case DrillBotBaseInteractionType.Catch:
                interactionFxPrefab = targetDrillBot.catchFxPrefab;
                interactionDuration = targetDrillBot.catchDuration;
                interactionStart = GetCatchInteractionStart(drillBot);
                interactionEnd = GetCatchInteractionEnd(drillBot);
                // Catch turns the bot to face the other way, 180 degrees about the base's local
                // right axis; catch also has no delay phase.
                targetDrillBot.transform.rotation = transform.rotation * Quaternion.AngleAxis(180, Vector3.right);
                break;
            default:
                break;
        }

        if (interactionFxPrefab != null)
        {
            Transform fx = EntityController.FxPool.Spawn(interactionFxPrefab.transform, FxLocation.position, FxLocation.rotation);
            interactFxInst = fx.GetComponent<VfxManager>();
            interactFxInst.StartFx(0, FxLocation, EntityController.FxPool);
        }

        drillAnchor.transform.position = interactionStart;

        UpdateDrillBotAttachment();

        if (interactionDelay > 0)
        {
            while (interactionDelay > 0)
            {
                // Time comes from the drill bot's DeltaMovementTime, so both delay and travel
                // follow that bot's clock.
                interactionDelay -= drillBot.DeltaMovementTime;
                yield return null;
            }
        }

        float timer = interactionDuration;
        // Ends when the timer runs out or when isInteracting is cleared elsewhere, such as by
        // AbortInteraction.
        while (isInteracting)
        {
            yield return null;

            timer -= drillBot.DeltaMovementTime;
            if (timer <= 0)
            {
                timer = 0;
                isInteracting = false;
            }

            // Quadratic ease-in: with duration 2, after 1 second perc is 0.5 squared, 0.25, so the
            // anchor is a quarter of the way; it reaches the end exactly when timer hits 0.
            float perc = 1 - (timer / interactionDuration);
            perc = perc * perc;

            drillAnchor.transform.position = Vector3.Lerp(interactionStart, interactionEnd, perc);
            UpdateDrillBotAttachment();
        }

        // Abort
        isInteracting = false;

        if (interactFxInst != null)
        {
            interactFxInst.EndFx(false);
            interactFxInst = null;
        }

        targetDrillBot = null;
    }

    protected void UpdateDrillBotAttachment()
    {
        if (targetDrillBot != null && targetDrillBot.drillFrontAnchor != null && drillAnchor != null)
        {
            // Keeps the bot's pivot where drillFrontAnchor lands on drillAnchor; a front anchor 1
            // unit ahead of the pivot puts the pivot 1 unit behind the anchor.
            Vector3 offset = targetDrillBot.transform.position - targetDrillBot.drillFrontAnchor.transform.position;
            targetDrillBot.transform.position = drillAnchor.position + offset;
        }
    }

    public void Explode()
    {
        AbortInteraction();

        // Stop any running coroutines
        StopAllCoroutines();
        // Unity cannot start coroutines on an inactive object, so an inactive base skips the
        // explode wait and the destroy.
        if (gameObject.activeInHierarchy)
            StartCoroutine(ProcessExplode());
    }

    protected IEnumerator ProcessExplode()
    {
        if (interactFxInst != null)
        {
            interactFxInst.EndFx(false);
        }

        isInteracting = false;

        bool isDone = false;
        // Waits at least one frame, then longer while a tracked interaction fx is still playing,
        // before DelayedDestroy.
        while (!isDone)
        {
            yield return null;

            isDone = true;
            if (interactFxInst != null)
            {
                if (interactFxInst.IsPlaying())
                    isDone = false;
                else
                    interactFxInst = null;
            }
        }
        
        DelayedDestroy();
    }
}
