/*
 * Modal confirmation for a gem purchase that shows header, body, history and formatted cost, then
 * relays the player's choice through stored callbacks. Display fills the texts, stores the three
 * callbacks and shows the panel. Confirm hands ServerFinishedCallback to the confirm callback and
 * shows the waiting graphic until that callback runs. Cancel, or Escape, runs the cancel callback
 * and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseConfirmationUI : MenuUIBase
{
	public Button confirmButton;

	public Button cancelButton;

	public Text headerText;

	public Text bodyText;

	public Text historyText;

	public Text costText;

	public Graphic costParent;

	public Graphic waitingParent;

	protected PurchaseConfirmCallback confirmCallback;

	protected PurchaseFinishedCallback finishedCallback;

	protected PurchaseCancelCallback cancelCallback;

	private static PurchaseConfirmationUI instance;

	public static PurchaseConfirmationUI Instance => instance;

	public override bool IsAllowedBeforeLogin => true;

	/// <summary>
	/// The static instance is assigned during construction, so it exists before any Awake.
	/// OnDestroy clears it only if it still points at this object.
	/// </summary>
	protected PurchaseConfirmationUI()
	{
		instance = this;
	}

	/// <summary>
	/// Starts hidden until Display is called.
	/// </summary>
	public override void Init()
	{
		base.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Text fields that are unassigned are skipped. Callbacks from an earlier Display are replaced.
	/// </summary>
	public void Display(string header, string message, string history, int gemCost, PurchaseConfirmCallback _confirmCallback, PurchaseFinishedCallback _finishedCallback, PurchaseCancelCallback _cancelCallback)
	{
		if (headerText != null)
		{
			headerText.text = header;
		}
		if (bodyText != null)
		{
			bodyText.text = message;
		}
		if (historyText != null)
		{
			historyText.text = history;
		}
		if (costText != null)
		{
			costText.text = LocalizationManager.Instance.FormatNumber(gemCost);
		}
		confirmCallback = _confirmCallback;
		finishedCallback = _finishedCallback;
		cancelCallback = _cancelCallback;
		base.gameObject.SetActive(true);
	}

	public void HandleConfirmClick()
	{
		// Without a confirm callback, confirming just closes the panel.
		if (confirmCallback != null)
		{
			if (confirmButton != null)
			{
				// Both buttons stay disabled until ServerFinishedCallback re-enables them, so a
				// second confirm cannot fire while the request is pending.
				confirmButton.enabled = false;
			}
			if (cancelButton != null)
			{
				cancelButton.enabled = false;
			}
			confirmCallback(ServerFinishedCallback);
			if (waitingParent != null && costParent != null)
			{
				waitingParent.gameObject.SetActive(true);
				costParent.gameObject.SetActive(false);
			}
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public void HandleCancelClick()
	{
		if (cancelCallback != null)
		{
			cancelCallback();
		}
		base.gameObject.SetActive(false);
	}

	public void OnGUI()
	{
		// Escape is handled on key release and takes the same path as the cancel button.
		if (Event.current.type == EventType.KeyUp && Event.current.keyCode == KeyCode.Escape)
		{
			HandleCancelClick();
		}
	}

	/// <summary>
	/// Restores the buttons and the cost display before passing the result on, so the panel is
	/// reset for its next Display, then hides it.
	/// </summary>
	protected void ServerFinishedCallback(WWW request, float timer)
	{
		if (confirmButton != null)
		{
			confirmButton.enabled = true;
		}
		if (cancelButton != null)
		{
			cancelButton.enabled = true;
		}
		if (waitingParent != null && costParent != null)
		{
			waitingParent.gameObject.SetActive(false);
			costParent.gameObject.SetActive(true);
		}
		if (finishedCallback != null)
		{
			finishedCallback(request, timer);
		}
		base.gameObject.SetActive(false);
	}
}
