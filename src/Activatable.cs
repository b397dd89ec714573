/*
 * Base behaviour for level objects that can be switched on and off. Activate and Deactivate set
 * isActivated and play pooled sound cues, and subclasses override them to add their own effect.
 * With autoStart, Init subscribes to the GameManager's segment events. The object then activates
 * at the end of the frame in which the player enters its parent LevelSegment, and deactivates on
 * leaving, which re-arms it for the next entry. Player contact with the trigger is tracked with a
 * check on each physics step, and handleTriggerOnSelf lets that contact call Activate and
 * Deactivate directly.
 */
using UnityEngine;
using System.Collections;

public class Activatable : MonoBehaviour
{
    public bool isActivated;
    [HideInInspector]
    public bool isDone;
    public bool autoStart;
    public bool resetOnInit;
    public bool handleTriggerOnSelf;

    /// <summary>
    /// One-shot arm for the segment-enter handler: consumed when an activation is scheduled,
    /// restored on segment exit and by Init and ResetRuntime when autoStart is set.
    /// </summary>
    protected bool needsActivateOnSegmentEnter = false;

    public SoundCue[] activateSounds;
    public Transform activateSoundParent;
    public SoundCue[] dectivateSounds;
    public Transform deactivateSoundParent;

    protected bool initialized = false;

    /// <summary>
    /// Snapshot of isActivated taken in Start and again in Init.
    /// </summary>
    protected bool oldIsActivated;

    private bool isPlayerInMyTrigger = false;

    protected bool hasStarted;

    /// <summary>
    /// The player's collider stays here while it is inside the trigger. FixedUpdate sets
    /// shouldRemovePlayer on every step, and OnTriggerStay clears it. If a full physics step passes
    /// without a stay message, FixedUpdate calls OnTriggerExit itself, so the player is dropped
    /// even when no exit message arrives.
    /// </summary>
    protected Collider playerCollider;
    protected bool shouldRemovePlayer;

    public bool IsPlayerInMyTrigger
    {
        get { return isPlayerInMyTrigger; }
        set { isPlayerInMyTrigger = value; }
    }

    public LevelSegment CurrentLevelSegment
    {
        // Looked up on every access, so moving the object under another segment changes the
        // result; GetComponentInParent also checks this object itself.
        get { return GetComponentInParent<LevelSegment>(); }
    }
    protected virtual void Start()
    {
        oldIsActivated = isActivated;

        hasStarted = true;
    }

    /// <summary>
    /// Can be called more than once. Removing the handlers before adding them keeps at most one
    /// subscription per event on repeated calls.
    /// </summary>
    public virtual void Init()
    {
        if(resetOnInit)
        {
            ResetRuntime();
        }

        oldIsActivated = isActivated;

        if (autoStart && GameManager.Instance != null)
        {
            GameManager.Instance.onPlayerEnteredLevelSegment -= OnPlayerEnteredLevelSegment;
            GameManager.Instance.onPlayerExitedLevelSegment -= OnPlayerExitedLevelSegment;
            
            GameManager.Instance.onPlayerEnteredLevelSegment += OnPlayerEnteredLevelSegment;
            GameManager.Instance.onPlayerExitedLevelSegment += OnPlayerExitedLevelSegment;
        }

        needsActivateOnSegmentEnter = autoStart;
    }

    protected void OnPlayerEnteredLevelSegment(LevelSegment segment)
    {
        // Fires only for this object's own segment and only once per arming. The flag is cleared
        // at once, so a second enter event before the delayed call runs does not start another
        // coroutine.
        if(segment == CurrentLevelSegment && !isDone && needsActivateOnSegmentEnter && gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayedActivate());
            needsActivateOnSegmentEnter = false;
        }
    }

    protected void OnPlayerExitedLevelSegment(LevelSegment segment)
    {
        // Leaving the segment switches off a running object and re-arms it, so it starts again on
        // the next entry.
        if(segment == CurrentLevelSegment && !isDone && isActivated && gameObject.activeInHierarchy)
        {
            Deactivate();
            needsActivateOnSegmentEnter = true;
        }
    }

    protected virtual IEnumerator DelayedActivate()
    {
        // Activation waits until the end of the frame in which the enter event was raised.
        yield return new WaitForEndOfFrame();

        Activate();
    }

    public virtual void Activate() 
    { 
        isDone = false;

        isActivated = true;

        // Cue placement: with activateSoundParent set, the cue sits at that parent's origin.
        // Otherwise a looping cue is parented here so it follows this object, and a one-shot cue
        // is only placed at this position and left unparented.
        if (activateSounds.Length > 0)
        {
            for(int i = 0; i < activateSounds.Length; i++)
            {
                if (SoundManager.Instance != null)
                {
                    SoundCue cue = SoundManager.Instance.PlayPooledCue(activateSounds[i]);
                    if (activateSoundParent != null)
                    {
                        cue.transform.parent = activateSoundParent;
                        cue.transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        if (cue.isLooping)
                        {
                            cue.transform.parent = transform;
                            cue.transform.position = transform.position;
                        }
                        else
                        {
                            cue.transform.position = transform.position;
                        }
                    }
                }
            }
        }
    }

    public virtual void Deactivate()
    {
        isDone = false;

        isActivated = false;

        if (dectivateSounds.Length > 0)
        {
            for (int i = 0; i < dectivateSounds.Length; i++)
            {
                if (SoundManager.Instance != null)
                {
                    SoundCue cue = SoundManager.Instance.PlayPooledCue(dectivateSounds[i]);
                    // Same placement rules as in Activate, using deactivateSoundParent.
                    if (deactivateSoundParent != null)
                    {
                        cue.transform.parent = deactivateSoundParent;
                        cue.transform.localPosition = Vector3.zero;
                    }
                    else
                    {
                        if (cue.isLooping)
                        {
                            cue.transform.parent = transform;
                            cue.transform.position = transform.position;
                        }
                        else
                        {
                            cue.transform.position = transform.position;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns runtime flags to their defaults and re-arms autostart activation; subscriptions made
    /// by Init are left in place.
    /// </summary>
    public virtual void ResetRuntime()
    {
        isActivated = false;
        isDone = false;

        needsActivateOnSegmentEnter = autoStart;
    }

    /// <summary>
    /// Detaches the segment handlers so the GameManager does not keep calling into a destroyed
    /// object.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (GameManager.Instance != null)
        {
            GameManager.Instance.onPlayerEnteredLevelSegment -= OnPlayerEnteredLevelSegment;
            GameManager.Instance.onPlayerExitedLevelSegment -= OnPlayerExitedLevelSegment;
        }
    }

    /// <summary>
    /// Empty hook for subclasses.
    /// </summary>
    public virtual void CleanUp()
    {
    }

    protected virtual void FixedUpdate()
    {
        if(playerCollider != null)
        {
            if(shouldRemovePlayer)
            {
                OnTriggerExit(playerCollider);
            }
            else
            {
                shouldRemovePlayer = true;
            }
        }
    }
    protected virtual void OnTriggerStay(Collider obj)
    {
        if (obj == playerCollider)
        {
            shouldRemovePlayer = false;
        }
    }

    protected virtual void OnTriggerEnter(Collider obj)
    {
        // Only colliders tagged "Player" are tracked; other objects leave the trigger state
        // untouched.
        if (obj.tag == "Player")
        {
            playerCollider = obj;

            shouldRemovePlayer = false;

            isPlayerInMyTrigger = true;

            // With handleTriggerOnSelf, trigger enter and exit drive Activate and Deactivate
            // directly, in addition to any segment-driven activation.
            if (handleTriggerOnSelf)
            {
                Activate();
            }
        }
    }

    protected virtual void OnTriggerExit(Collider obj)
    {
        if (obj.tag == "Player")
        {
            playerCollider = null;

            isPlayerInMyTrigger = false;

            if (handleTriggerOnSelf)
            {
                Deactivate();
            }
        }
    }
}
