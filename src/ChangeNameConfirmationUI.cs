/*
 * Confirms a user name change. It reads the new name and cost from the scene's UI state, then
 * shows either a free or a paid confirm button. It sends the rename request and keeps every button
 * disabled until the server callback closes the window.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChangeNameConfirmationUI : BaseWindow
{
	public	Button noCostConfirmButton;
	public	Button confirmButton;
	public	Button cancelButton;
	public	Text bodyText;
	public	Text costText;
	public	Graphic costParent;
	public	Graphic waitingParent;

	protected int changeUserNameCost;
	protected string newUserName = string.Empty;

	//****************************************************************	
	public void FetchData(string sceneKey)
	{
		Dictionary<string, string> stateVars = UIStateManager.Instance.GetCurrentUIState(sceneKey);

		newUserName = string.Empty;
		// The new name comes from the "NewUserName" state variable.
		stateVars.TryGetValue("NewUserName", out newUserName);

		changeUserNameCost = 50; // Fall back on this if we don't have a set cost
		string costString;
		// A cost variable in the state replaces the default. For example, "0" gives a cost of 0,
		// which selects the no-cost button.
		if (stateVars.TryGetValue("ChangeUserNameCost", out costString))
			changeUserNameCost = int.Parse(costString);
	}

	//****************************************************************	
	public override void UpdateDisplay(string sceneKey)
	{
		FetchData(sceneKey);

		// Exactly one confirm button is shown: a cost of 0 or less shows the no-cost button, and
		// anything higher shows the paid one.
		noCostConfirmButton.gameObject.SetActive(changeUserNameCost<=0);
		confirmButton.gameObject.SetActive(changeUserNameCost>0);

		bodyText.text = newUserName;
		costText.text = LocalizationManager.Instance.FormatNumber(changeUserNameCost);

		base.UpdateDisplay(sceneKey);
	}

	//****************************************************************	
	public void HandleConfirmClick()
	{
		// Disabling all three buttons stops a second request or a cancel while the first request
		// is in flight.
		cancelButton.enabled = false;
		confirmButton.enabled = false;
		noCostConfirmButton.enabled = false;

		// The waiting and cost views swap only when both are assigned.
		if (waitingParent!=null && costParent!=null)
		{
			waitingParent.gameObject.SetActive(true);
			costParent.gameObject.SetActive(false);
		}

		ClientRequests.Instance.UpdateUserName(newUserName, this.ServerFinishedCallback);
	}

	//****************************************************************	
	protected void ServerFinishedCallback(WWW request, float timer)
	{
		if (waitingParent!=null && costParent!=null)
		{
			waitingParent.gameObject.SetActive(false);
			costParent.gameObject.SetActive(true);
		}

		// ClientRequests handles the server result before the window closes.
		ClientRequests.Instance.UpdateAccountNameCallback(request, timer);

		OnClose();

		// The buttons are turned back on after closing, so the window works again the next time it
		// opens.
		cancelButton.enabled = true;
		confirmButton.enabled = true;
		noCostConfirmButton.enabled = true;
	}

	//****************************************************************	
	public void HandleCancelClick()
	{
		OnClose();

		cancelButton.enabled = true;
		confirmButton.enabled = true;
		noCostConfirmButton.enabled = true;
	}
}
