/*
 * When the player enters its trigger, activates once and passes its list of text entries to every
 * subscriber of the static OnEnter event. The hasActivated flag blocks repeat activations even
 * after Deactivate. Only a resettable controller clears that flag, through ResetRuntime or
 * CleanUp.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class SimpleTextGroup
{
    public string text;
    public float delay = 3;
}

public class SimpleTextController : Activatable
{
    public bool isResettable = false;
    public List<SimpleTextGroup> textList = new List<SimpleTextGroup>();
    /// <summary>
    /// Separate from isActivated: this flag stays set after Deactivate, which keeps the text from
    /// being sent a second time.
    /// </summary>
    private bool hasActivated = false;

    public delegate void OnSimpleTextEnter(List<SimpleTextGroup> textList);
    /// <summary>
    /// Static, so each subscriber hears text from every controller instance.
    /// </summary>
    public static event OnSimpleTextEnter OnEnter;

	// Update is called once per frame
	void Update ()
    {
	}

    /// <summary>
    /// Does not call the base trigger handling; only colliders tagged Player lead to activation.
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
        if (isActivated == true || hasActivated == true)
        {
            return;
        }
        hasActivated = true;

        // Raised before base.Activate, and only when at least one handler is subscribed.
        if (OnEnter != null)
        {
            OnEnter(textList);
        }

        base.Activate();
    }

    public override void Deactivate()
    {
        if (isActivated == false)
        {
            return;
        }

        base.Deactivate();
    }

    public override void ResetRuntime()
    {
        if (isResettable == false)
        {
            return;
        }
        // Clears both flags directly without calling the base ResetRuntime, and does nothing
        // unless isResettable is set.
        isActivated = false;
        hasActivated = false;
    }

    public override void CleanUp()
    {
        ResetRuntime();
    }
}
