using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Simple version of PlayerPreviewWidget - Displays a character.
/// Adding a widget: Apply this script to the PlayerRawImage object you want to use. Pass the JSON of
/// your character to display in a SimplePreviewChar variable.
/// </summary>
public class SimplePlayerPreviewWidget : BaseWidget
{

    public static event SimplePlayerPreviewWidgetEvent OnAnimButton;
    public static event SimplePlayerPreviewWidgetEvent OnSpinLeft;
    public static event SimplePlayerPreviewWidgetEvent OnSpinRight;
    public static event SimplePlayerPreviewWidgetEvent OnSpinStop;
    public static event SimplePlayerPreviewWidgetEvent OnSpinReset;
    public static event SimplePlayerPreviewWidgetEvent OnSpin;

    /// <summary>
    /// speedVal is the spin amount for OnSpin and 0 otherwise.
    /// </summary>
    public delegate void SimplePlayerPreviewWidgetEvent(CharacterJaltaria character, float speedVal);

    /// <summary>
    /// Shared by both preview widgets. Listeners get the render texture and whether it should be
    /// shown.
    /// </summary>
    public static event simplePlayerPreviewEnabled OnWidgetEnable;

    public delegate void simplePlayerPreviewEnabled(Texture refTexture, bool Show);

    public RectTransform swipeRect;
    public float maxSpinSwipeFactor = 40.0f;
    public float spinSpeed = 0.2f;
    protected bool enableSwipe = false;
    protected Vector3 lastTouchPos = Vector3.zero;
    protected CharacterJaltaria charToShow;
    protected GameObject chrGO;

    //Our main render texture, displayed in this texture, gets cleaned up by the RawImage object unless we nab it ourselves.
    protected Texture referencedRenderTexture;


    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy()
    {
        SwipeManager.Instance.OnTouch -= HandleTouch;
        SwipeManager.Instance.OnTouchMove -= HandleTouchMove;
        // Stop and reset are sent only if a character was shown, so listeners return it to its
        // rest pose.
        if (charToShow != null)
        {
            if (OnSpinStop != null)
            {
                OnSpinStop(charToShow, 0.0f);
            }
            if (OnSpinReset != null)
            {
                OnSpinReset(charToShow, 0.0f);
            }
        }
        if (chrGO != null)
        {
            // chrGO holds the character created in UpdateDisplay. This widget owns it and destroys
            // it with itself.
            Destroy(chrGO);
        }
    }

    protected void Awake()
    {
        RawImage mainRawImage = GetComponentInChildren<RawImage>();
        if(mainRawImage != null)
        {
            referencedRenderTexture = mainRawImage.texture;
        }
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public override void Init(BaseWindow win, string sKey)
    {
        // Init may run more than once. Removing first prevents duplicate touch handlers.
        SwipeManager.Instance.OnTouch -= HandleTouch;
        SwipeManager.Instance.OnTouch += HandleTouch;

        SwipeManager.Instance.OnTouchMove -= HandleTouchMove;
        SwipeManager.Instance.OnTouchMove += HandleTouchMove;

        base.Init(win, sKey);
    }

    /// <summary>
    /// Pass off enable info to any listeners.
    /// </summary>
    public static void DoOnWidgetEnable(Texture refTexture, bool show)
    {
        if(OnWidgetEnable != null)
        {
            OnWidgetEnable(refTexture, show);
        }
    }
    //Called on window switch.
    public void OnEnable()
    {
        DoOnWidgetEnable(referencedRenderTexture, true);
    }

    public void OnDisable()
    {
        DoOnWidgetEnable(referencedRenderTexture, false);
    }

    /// <summary>
    /// You MUST keep a reference to the return value of this function and use it to disable the
    /// widget when you no longer need to see it!
    /// </summary>
    public static RawImage[] WidgetEnableOldStyle(GameObject go)
    {
        // Includes inactive children. Callers must pass this same array to WidgetDisableOldStyle
        // so each enabled texture is disabled.
        RawImage[] outTextures = go.GetComponentsInChildren<RawImage>(true);

        if (outTextures != null)
        {
            foreach (RawImage ri in outTextures)
            {
                DoOnWidgetEnable(ri.texture, true);
            }
        }

        return outTextures;
    }

    public static void WidgetDisableOldStyle(RawImage[] renderTextures)
    {
        if (renderTextures != null)
        {
            foreach (RawImage ri in renderTextures)
            {
                DoOnWidgetEnable(ri.texture, false);
            }
        }
    }

    /// <summary>
    /// Updates the display.
    /// </summary>
    /// <param name="uiState">Ui state.</param>
    public override void UpdateDisplay(Dictionary<string, string> uiState)
    {
        // The previous character object is destroyed on every update. If SimplePreviewChar is
        // absent, charToShow keeps its earlier value.
        if(chrGO != null)
        {
            Destroy(chrGO);
        }
        if (uiState != null && uiState.ContainsKey("SimplePreviewChar"))
        {
            // A fresh GameObject hosts the parsed character. It is destroyed on the next update or
            // in OnDestroy.
            chrGO = new GameObject();
            charToShow = CharacterJaltaria.FromJSON(chrGO, new JSONObject(uiState["SimplePreviewChar"]));
        }
        base.UpdateDisplay(uiState);
    }

    private void HandleTouch(Vector2 touchPos, int fingerId)
    {
        // Only the first finger counts, and only while this widget's window is on top.
        if (charToShow != null && parentWin.IsTopWindow() && fingerId == 0)
        {
            if (OnSpinStop != null)
            {
                OnSpinStop(charToShow, 0);
            }
            // Swiping is armed only when the touch starts inside swipeRect.
            if (RectTransformUtility.RectangleContainsScreenPoint(swipeRect, touchPos, EventSystem.current.GetComponent<Camera>()))
            {
                enableSwipe = true;
            }
            else
            {
                enableSwipe = false;
            }
        }
    }

    private void HandleTouchMove(Vector2 touchPos, int fingerId)
    {
        if (charToShow != null && parentWin.IsTopWindow() && fingerId == 0 && enableSwipe)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(swipeRect, touchPos, EventSystem.current.GetComponent<Camera>()))
            {
                // Same mapping as the pet widget: +100 px becomes -100, is clamped to -40, and
                // times 0.2 gives -8.
                float sw = Mathf.Clamp((touchPos.x - lastTouchPos.x) * -1.0f, -1.0f * maxSpinSwipeFactor, maxSpinSwipeFactor) * spinSpeed;
                if (OnSpin != null)
                {
                    OnSpin(charToShow, sw);
                }
                lastTouchPos = touchPos;
            }
        }
    }


    /// <summary>
    /// Handles tap on screen button to animate player
    /// </summary>
    public void OnAnimButtonClick()
    {
        if (charToShow != null && OnAnimButton != null)
        {
            OnAnimButton(charToShow, 0);
        }
    }
}
