/*
 * Queues popup windows and opens them one at a time through UIStateManager, setting each entry's
 * scene variables before its window. PushPopup only enqueues, and LateUpdate does the work
 * whenever no popup is marked active. It first pops the previous entry's scene variables, then
 * dequeues the next entry, pushes its variables and finally pushes its window. The windowActive
 * flag is cleared when BaseWindow reports a closed window whose key matches the last shown entry,
 * so the next queued entry opens on the following LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupWindowSequencer : MonoBehaviour
{
	/// <summary>
	/// One queued popup: the window key to push and the scene variables it needs, keyed by variable
	/// name.
	/// </summary>
	public class PopupStackEntry
	{
		public string windowKey;
		public Dictionary<string, string> sceneVars = new Dictionary<string, string>();

		public PopupStackEntry(string popupWindowKey, Dictionary<string, string> vars)
		{
			windowKey = popupWindowKey;
			sceneVars = vars;
		}
	}

	public string sceneKey;

	public static PopupWindowSequencer Instance { get; protected set; }

	protected Queue<PopupStackEntry> popupQueue = new Queue<PopupStackEntry>();

	protected bool windowActive;

	protected PopupStackEntry last;

	private void Start()
	{
		Instance = this;
		// Unsubscribing first keeps the handler from being attached twice if Start runs again on
		// this object.
		BaseWindow.OnBaseWindowClosed -= HandleBaseWindowClose;
		BaseWindow.OnBaseWindowClosed += HandleBaseWindowClose;
	}

	private void OnDestroy()
	{
		BaseWindow.OnBaseWindowClosed -= HandleBaseWindowClose;
		Instance = null;
	}

	public void PushPopup(PopupStackEntry popup)
	{
		popupQueue.Enqueue(popup);
	}

	protected void HandleBaseWindowClose(BaseWindow win)
	{
		// Closes of other windows are ignored, so only the popup this sequencer opened lets the
		// queue advance.
		if (last != null && last.windowKey == win.GetWindowKey())
		{
			windowActive = false;
		}
	}

	private void LateUpdate()
	{
		if (!windowActive && popupQueue.Count > 0)
		{
			// The previous entry's variables are popped only when another entry is about to be
			// shown, so the variables of the last shown popup remain pushed once the queue is
			// empty.
			if (last != null && last.sceneVars != null)
			{
				foreach (KeyValuePair<string, string> sceneVar in last.sceneVars)
				{
					UIStateManager.Instance.PopSceneVar(sceneKey, sceneVar.Key);
				}
			}
			PopupStackEntry popupStackEntry = popupQueue.Dequeue();
			last = popupStackEntry;
			windowActive = true;
			if (popupStackEntry.sceneVars != null)
			{
				foreach (KeyValuePair<string, string> sceneVar in popupStackEntry.sceneVars)
				{
					UIStateManager.Instance.PushSceneVar(sceneKey, sceneVar.Key, sceneVar.Value);
				}
			}
			UIStateManager.Instance.PushWindow(sceneKey, popupStackEntry.windowKey);
		}
	}
}
