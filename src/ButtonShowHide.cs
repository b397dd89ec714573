/*
 * Clicking activates showObjects and deactivates hideObjects. With toggle set, each later click
 * swaps the two sets, so the second click reverses the first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonShowHide : ButtonBase
{
	public GameObject[] showObjects;
	public GameObject[] hideObjects;
	public bool toggle;

	/// <summary>
	/// This is the state applied on the next click; it starts true, so the first click always shows
	/// showObjects.
	/// </summary>
	protected bool targetState = true;

	//****************************************************************	
	protected override void DoActualClick(PointerEventData eventData)
	{
		foreach (GameObject gameObj in showObjects)
		{
			gameObj.SetActive(targetState);
		}

		foreach (GameObject gameObj in hideObjects)
		{
			gameObj.SetActive(!targetState);
		}

		if (toggle == true)
		{
			targetState = !targetState;
		}

		base.DoActualClick(eventData);
	}
}
