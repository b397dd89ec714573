/*
 * Shows a message box with a single button. Display sets the text, stores an optional callback,
 * shows the box and plays an error or notify sound; the OK button or Escape hides the box and then
 * runs that callback. Init preloads one pooled copy of each sound and starts the box hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void MsgBoxCallback();

public class MessageBoxUI : MenuUIBase
{
	public Text msgText;
	protected MsgBoxCallback okCallback;
	
	public SoundCue errorSound;
	public SoundCue notifySound;

	public override bool IsAllowedBeforeLogin { get { return true; } }

	///////////////////
	/// Public Methods
	///////////////////
	
	public override void Init()
	{
		if (errorSound != null && SoundManager.Instance != null)
			SoundManager.Instance.EnsureSoundCueExistsInPool(errorSound, 1);
		if (notifySound != null && SoundManager.Instance != null)
			SoundManager.Instance.EnsureSoundCueExistsInPool(notifySound, 1);
		gameObject.SetActive(false);
	}

	public void OnGUI()
	{
		if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape)
			HandleOKClick();		
	}

	public void HandleOKClick()
	{
		gameObject.SetActive(false);
		if (okCallback != null)
			okCallback();
	}
	
	public void Display(string message, MsgBoxCallback callback = null, bool errorStyle = false)
	{
		if (msgText != null)
			msgText.text = message;

		okCallback = callback;
		gameObject.SetActive(true);

        // The error sound plays only when errorStyle is set and an error sound is assigned. In
        // every other case, including an error call with no error sound, the notify sound plays if
        // one is set.
        if (errorSound != null && errorStyle == true)
            SoundManager.Instance.PlayPooledCue(errorSound);
		else if (notifySound != null)
			SoundManager.Instance.PlayPooledCue(notifySound);
	}
}
