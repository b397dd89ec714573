using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Simple version of PlayerPreviewWidget - Displays a pet instead.
/// Adding a widget: Apply this script to the PlayerRawImage object you want to use. Pass the ID of
/// your pet to display in a SimplePreviewPetID variable. You can also pass a bool called
/// SimplePreviewPetIsOpponent if you want the preview to display differently.
/// </summary>
public class SimplePetPreviewWidget : BaseWidget
{
    public static event SimplePetPreviewWidgetEvent OnAnimButton;
    public static event SimplePetPreviewWidgetEvent OnSpinLeft;
    public static event SimplePetPreviewWidgetEvent OnSpinRight;
    public static event SimplePetPreviewWidgetEvent OnSpinStop;
    public static event SimplePetPreviewWidgetEvent OnSpinReset;
    public static event SimplePetPreviewWidgetEvent OnSpin;

    /// <summary>
    /// speedVal is the spin amount for OnSpin and always 0 for stop, reset and anim.
    /// </summary>
    public delegate void SimplePetPreviewWidgetEvent(int petID, bool isOpponent, float speedVal);

    public RectTransform swipeRect;
    public float maxSpinSwipeFactor = 40.0f;
    public float spinSpeed = 0.2f;
    protected bool enableSwipe = false;
    protected Vector3 lastTouchPos = Vector3.zero;
    protected int petID = -1; //The ID of the pet to display. -1 means "don't allow spinning yet".
    protected bool isOpponent = false;

    protected Texture referencedRenderTexture;


    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy()
    {
        SwipeManager.Instance.OnTouch -= HandleTouch;
        SwipeManager.Instance.OnTouchMove -= HandleTouchMove;
        // Stop and reset are sent only if a pet was set, so listeners return the model to its rest
        // pose.
        if(petID != -1)
        {
            if (OnSpinStop != null)
            {
                OnSpinStop(petID, isOpponent, 0);
            }
            if (OnSpinReset != null)
            {
                OnSpinReset(petID, isOpponent, 0);
            }
        }
    }

    protected void Awake()
    {
        RawImage mainRawImage = GetComponentInChildren<RawImage>();
        if(mainRawImage != null)
        {
            // The texture is captured once here. Enable and disable notifications always name this
            // texture.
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

    //Called on window switch.
    public void OnEnable()
    {
        // Sent through SimplePlayerPreviewWidget so listeners on that one static event serve both
        // widget kinds.
        SimplePlayerPreviewWidget.DoOnWidgetEnable(referencedRenderTexture, true);
    }

    public void OnDisable()
    {
        SimplePlayerPreviewWidget.DoOnWidgetEnable(referencedRenderTexture, false);
    }

    /// <summary>
    /// Updates the display.
    /// </summary>
    /// <param name="uiState">Ui state.</param>
    public override void UpdateDisplay(Dictionary<string, string> uiState)
    {
        // Reset on every update, so a state without the key disables spinning. int.TryParse writes
        // 0 on failure, so a present but unparsable id gives pet 0, not -1.
        petID = -1;
        isOpponent = false;
        if (uiState != null)
        {
            if (uiState.ContainsKey("SimplePreviewPetID"))
            {
                int.TryParse(uiState["SimplePreviewPetID"], out petID);
            }
            if (uiState.ContainsKey("SimplePreviewPetIsOpponent"))
            {
                bool.TryParse(uiState["SimplePreviewPetIsOpponent"], out isOpponent);
            }
        }
        base.UpdateDisplay(uiState);
    }

    private void HandleTouch(Vector2 touchPos, int fingerId)
    {
        // Only the first finger counts, and only while this widget's window is on top.
        if (petID != -1 && parentWin.IsTopWindow() && fingerId == 0)
        {
            if (OnSpinStop != null)
            {
                OnSpinStop(petID, isOpponent, 0);
            }
            // Swiping is armed only when the touch starts inside swipeRect. A null camera from the
            // EventSystem object means screen-space overlay.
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
        if (petID != -1 && parentWin.IsTopWindow() && fingerId == 0 && enableSwipe)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(swipeRect, touchPos, EventSystem.current.GetComponent<Camera>()))
            {
                // Dragging right spins negative. For example, +100 px is negated to -100, clamped
                // to -40 and multiplied by 0.2, giving -8.
                float sw = Mathf.Clamp((touchPos.x - lastTouchPos.x) * -1.0f, -1.0f * maxSpinSwipeFactor, maxSpinSwipeFactor) * spinSpeed;
                if (OnSpin != null)
                {
                    OnSpin(petID, isOpponent, sw);
                }
                // Updated only while the finger stays inside swipeRect.
                lastTouchPos = touchPos;
            }
        }
    }


    /// <summary>
    /// Handles tap on screen button to animate player
    /// </summary>
    public void OnAnimButtonClick()
    {
        if (petID != -1 && OnAnimButton != null)
        {
            OnAnimButton(petID, isOpponent, 0);
        }
    }
}
