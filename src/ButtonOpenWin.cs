/*
 * Clicking pushes the window named by windowKey onto the current scene. A null or empty key skips
 * only the push, and the base click handling still runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonOpenWin : ButtonBase
{
	public	string	windowKey;

	//****************************************************************	
	protected override void DoActualClick(PointerEventData eventData)
	{
		// Open the window unless we don't have one
		if (windowKey!=null && windowKey != string.Empty)
		{
			UIStateManager.Instance.PushWindow(UIStateManager.Instance.CurrentSceneName, windowKey);
		}

		base.DoActualClick(eventData);
	}
}
