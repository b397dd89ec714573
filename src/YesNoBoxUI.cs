/*
 * Yes/no box that stays hidden until Display sets its message and callbacks. Either button, or
 * releasing Escape for no, hides it before running the matching callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class YesNoBoxUI : MenuUIBase 
{
	public Text msgText;
	
	#region internal
	protected MsgBoxCallback yesCallback;
	protected MsgBoxCallback noCallback;
	#endregion
	
    public override bool IsAllowedBeforeLogin
    {
        get
        {
            return true;
        }
    }

	public override void Init()
	{
		gameObject.SetActive(false);
	}
	
	public void Display(string message, MsgBoxCallback yesCB, MsgBoxCallback noCB)
	{
		if (msgText != null) {
			msgText.text = message;
		}
		yesCallback = yesCB;
		noCallback = noCB;
		gameObject.SetActive(true);
	}
	
	public void OnGUI()
	{
		// Escape counts only on key release and is handled exactly like the No button.
		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Escape)
			HandleNoClick();
	}

	public void HandleYesClick()
	{
		// Hiding before the callback lets a callback call Display again and leave the box visible.
		gameObject.SetActive(false);
		if (yesCallback != null) {
			yesCallback();
		}
	}
	
	public void HandleNoClick()
	{
		gameObject.SetActive(false);
		if (noCallback != null) {
			noCallback();
		}
	}
}
