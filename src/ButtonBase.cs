/*
 * Extends the Unity UI Button with pointer events, a click sound and an extra OnButtonClicked
 * callback. A click is dropped while a tooltip is showing. Otherwise the sound plays first, or,
 * when waitForSound is set, the button waits behind a loading box until the sound ends.
 * DoActualClick then raises OnButtonClicked and the base onClick. ButtonCloseMenu closes the
 * current menu from OnTouch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonBase : Button
{
    [SerializeField]
    public UnityEvent OnDown;
    public UnityEvent OnUp;
    public UnityEvent OnEnter;
    public UnityEvent OnExit;
    public OnButtonBaseEvent OnButtonClicked;
    public SoundCue customClickSound;
    public Text label;
    public bool disableSound = false;
    public bool waitForSound = false;
    protected Menu owningMenu;
    /// <summary>
    /// Falls back to the menu's shared click sound when no custom cue is set.
    /// </summary>
    public SoundCue ClickSound { get { return customClickSound != null ? customClickSound : Menu.ClickSoundPrefab; } }
    /// <summary>
    /// Finds the first child Text on first use and caches it in label.
    /// </summary>
    public Text Label { get { if (label == null) { label = SceneUtils.GetComponentInChildren<Text>(this); } return label; } }
    public string text { get { return Label.text; } set { Label.text = value; } }

    protected override void Start ()
    {
        base.Start();
        owningMenu = SceneUtils.GetComponentInParent<Menu>(this);
        // The click sound is added to the pool only in play mode.
        if (Application.isPlaying)
        {
            SoundManager.Instance.EnsureSoundCueExistsInPool(ClickSound);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (ToolTipManager.Instance != null && ToolTipManager.Instance.IsToolTipActive)
        {
            return;
        }
        CanvasGroup cg = null;
        if (this != null && gameObject != null && gameObject.transform.parent != null)
        {
            cg = GetComponentInParent<CanvasGroup>();
        }
        // The sound path applies only when onClick has inspector-assigned listeners and both this
        // button and any parent CanvasGroup are interactable; otherwise the click goes through
        // with no sound.
        if (onClick.GetPersistentEventCount() > 0 && interactable && (cg == null || cg.interactable == true))
        {
            if (waitForSound)
            {
                ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("msg_loading", "Loading..."), 3f);
                StartCoroutine(WaitForSoundPointerClick(eventData));
            }
            else
            {
                if (disableSound == false && SoundManager.Instance != null && ClickSound != null)
                {
                    SoundManager.Instance.PlayPooledCue(ClickSound, null, Vector3.zero);
                }
                DoActualClick(eventData);
            }
        }
        else
        {
            DoActualClick(eventData);
        }
    }

    protected virtual void DoActualClick(PointerEventData eventData)
    {
        // Raised before base.OnPointerClick, so OnButtonClicked listeners run before onClick.
        if (OnButtonClicked != null)
        {
            OnButtonClicked(this);
        }
        base.OnPointerClick(eventData);
    }

    protected virtual IEnumerator WaitForSoundPointerClick(PointerEventData eventData)
    {
        // Turning interactable off while the sound plays blocks repeat clicks; with disableSound
        // set, the click happens as soon as the box is hidden.
        if (disableSound == false)
        {
            interactable = false;
            yield return StartCoroutine(SoundManager.Instance.PlayPooledCueAndWait(ClickSound, null, Vector3.zero));
            interactable = true;
        }
        ModeManager.Instance.HideWaitingBox();
        DoActualClick(eventData);
    }

    public virtual void OnTouch()
    {
    }

    /// <summary>
    /// Each pointer override keeps the base Button behavior and then invokes the matching inspector
    /// event.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        OnDown.Invoke();
    }
    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        OnUp.Invoke();
    }
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        OnEnter.Invoke();
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        OnExit.Invoke();
    }
}


// Closes the current menu.
public class ButtonCloseMenu : ButtonBase
{
    public override void OnTouch()
    {
        base.OnTouch();
        MenuManager.Instance.CloseCurrentMenu();
    }
}
