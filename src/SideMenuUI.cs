/*
 * Hides this side menu when a SwipeManager touch lands outside its rectangle, subscribing in Start
 * and unsubscribing in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SideMenuUI : MonoBehaviour 
{
	public Button toggleButton;

	public void Start()
	{
		SwipeManager swipe = SwipeManager.Instance;
		if(swipe)
		{
			swipe.OnTouch += HandleTouch;
		}
	}

	public void OnDestroy()
	{
		SwipeManager swipe = SwipeManager.Instance;
		if(swipe)
		{
			swipe.OnTouch -= HandleTouch;
		}
	}

	public void ToggleActive()
	{
		gameObject.SetActive(!gameObject.activeSelf);
	}

	public void HandleTouch(Vector2 touchPos2D, int fingerId)
	{
		if(gameObject.activeSelf)
		{
			if(toggleButton != null && RectTransformUtility.RectangleContainsScreenPoint(
					toggleButton.gameObject.GetComponent<RectTransform>(), 
					touchPos2D, EventSystem.current.GetComponent<Camera>()))
			{
				// Touches on the toggle button are ignored here, so this handler never hides the
				// menu for them.
				return;
			}

			if(!RectTransformUtility.RectangleContainsScreenPoint(
					gameObject.GetComponent<RectTransform>(), 
					touchPos2D, EventSystem.current.GetComponent<Camera>()))
			{
				gameObject.SetActive(false);
			}
		}
	}
}
