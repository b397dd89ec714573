/*
 * Runs a timed sequence that activates or deactivates other Activatables while this one is active.
 * Update steps through activatableList, waiting each entry's delay after the previous step before
 * calling Activate or Deactivate on every Activatable component of its target. After the last
 * entry and loopDelay seconds, the sequence either stops and invokes onFinished (runOnce) or
 * restarts from the top if the player is in the parent LevelSegment. Activation comes from the
 * player entering the trigger or from the base class's autostart path, and hasActivated with
 * canReactivate limits it to one run unless re-enabled or reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActivationManager : Activatable
{
    public enum ActivationType
    {
        Activate,
        Deactivate,
    }

    /// <summary>
    /// One step of the sequence. delay is counted from the previous step, not from the sequence
    /// start. activatablesArray is filled on first use with all Activatable components on the
    /// target's GameObject when it is null or empty.
    /// </summary>
    [System.Serializable]
    public class ActivationGroup
    {
        public float delay;
        public Activatable activatable;
        public Activatable[] activatablesArray;
        public ActivationType activationType;
    }

    [HideInInspector]
    public List<ActivationGroup> activatableList = new List<ActivationGroup>();
    /// <summary>
    /// Seconds to wait after the last step before finishing or looping.
    /// </summary>
    public float loopDelay = 5;
    public bool runOnce;
    public bool canReactivate = false;    

    public OnFinished onFinished;

    float timer;
    int index;

    /// <summary>
    /// Set by the first successful Activate; with canReactivate false it blocks later activations
    /// until ResetRuntime or CleanUp clears it.
    /// </summary>
    bool hasActivated = false;

    Collider myCollider;

    protected LevelSegment parentSegment;
    public LevelSegment ParentSegment
    {
        get 
        {
            // Cached lazily; ResetRuntime and CleanUp null the cache so the next access looks it
            // up again.
            if(parentSegment == null)
            {
                parentSegment = GetComponentInParent<LevelSegment>();
            }

            return parentSegment; 
        }
    }

    protected override void Start()
    {
        base.Start();

        myCollider = GetComponent<Collider>();
    }

    public override void Init()
    {
        base.Init();

        parentSegment = GetComponentInParent<LevelSegment>();
    }

    void Update()
    {
        // Nothing advances while inactive or outside a segment, so timer and index stay frozen.
        if (!isActivated || ParentSegment == null)
        {
            return;
        }

        // Activate each item in the list based on the timer
        timer = timer + Time.deltaTime;
        if (index < activatableList.Count)
        {
            // Several steps can fire in one frame, but only if the later ones have a delay of 0 or
            // less, because the timer is reset to 0 after each step and any overshoot is dropped.
            // Example: delays 0, 0, 2 fire the first two steps in the first frame and the third
            // after 2 more seconds.
            while (timer >= activatableList[index].delay)
            {
                //Activate object, who is assigned to be activated, from the list
                if (activatableList[index].activatable)
                {
                    // A step with no target is skipped but still consumes its delay and advances
                    // index.
                    if(activatableList[index].activatablesArray == null || activatableList[index].activatablesArray.Length <= 0)
                    {
                        activatableList[index].activatablesArray = activatableList[index].activatablesArray = activatableList[index].activatable.GetComponents<Activatable>();
                    }

                    for(int i = 0; i < activatableList[index].activatablesArray.Length; i++)
                    {
                        switch (activatableList[index].activationType)
                        {
                            case ActivationType.Activate:
                                activatableList[index].activatablesArray[i].Activate();
                                break;
                            case ActivationType.Deactivate:
                                activatableList[index].activatablesArray[i].Deactivate();
                                break;
                        }
                    }                    
                }

                //restart timer
                timer = 0;

                // index is ok to be increased. Until index reaches index's max limit
                index = index + 1;

                //End activation sequence
                if (index >= activatableList.Count)
                {
                    break;
                }
            }
        }

        //All activation sequences from the list are done. Save the time for repeat the routine
        else if (timer > loopDelay)
        {
            // With runOnce the manager turns itself off without calling Deactivate, so no
            // deactivate sounds play. It then invokes onFinished.
            if(runOnce)
            {
                isActivated = false;

                if (onFinished != null)
                {
                    onFinished();
                }

                return;
            }

            // List has finished. Check out parent level segment for the player's existance  and restart from the beginning if player is in.
            if (ParentSegment != null && ParentSegment.PlayerIsInSegment)
            {
                //RESET FOR LOOPING - based on level segment when enabled
                index = 0;
                // Restart happens only with the player inside the segment. Otherwise timer keeps
                // growing and this check repeats every frame until the player returns.
                timer = 0;
            }
        }
    }
    /// <summary>
    /// Replaces the base enter handling, so the player collider is not tracked here and any player
    /// contact calls Activate. Exits still go through the base handler.
    /// </summary>
    protected override void OnTriggerEnter(Collider obj)
    {   
        if (obj.tag == "Player")
        {
            Activate();
        }
    }

    public override void Activate()
    {
        // Ignored while a sequence is running, and after the first run unless canReactivate is
        // set.
        if(isActivated || ((hasActivated == true) && (canReactivate == false)))
        {
            return;
        }

        hasActivated = true;

        //reset activation state
        index = 0;
        timer = 0;

        base.Activate();
    }

    public override void Deactivate()
    {
        // Deactivating an idle manager does nothing, so deactivate sounds only play when it was
        // running. index and timer are kept but reset by the next Activate.
        if(isActivated == false)
        {
            return;
        }

        base.Deactivate();
    }

    public override void ResetRuntime()
    {
        base.ResetRuntime();

        // myCollider is only assigned in Start, so this has no effect before Start has run.
        if (myCollider != null)
        {
            myCollider.enabled = true;
        }

        parentSegment = null;

        hasActivated = false;
    }

    public override void CleanUp()
    {
        parentSegment = null;

        hasActivated = false;
    }
}
