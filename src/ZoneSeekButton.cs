/*
 * Map button that scrolls mapMenu to zoneName when clicked, and drives its animator states by name
 * from interactability, selection and pointer input. The last played state is cached so the same
 * state is never replayed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ZoneSeekButton : ButtonBase
{
	public string zoneName;
	public MenuMapUI mapMenu;
	
	protected Animator buttonAnimator;
	protected bool isCurrentZone;
	protected string currentState;
	
	protected override void Awake()
	{
		buttonAnimator = GetComponent<Animator>();
		base.Awake();
	}
	
	protected override void OnEnable()
	{
		// Clearing the cache on enable makes the next SetState play even when it asks for the
		// state shown before the button was disabled.
		currentState = string.Empty;
		base.OnEnable();
	}
	
	public void UpdateState(bool isActive, bool isSelected)
	{
		interactable = isActive;
		isCurrentZone = isSelected;
		UpdateState();
	}
	
	protected void UpdateState()
	{
		// Disabled wins over selection; an enabled button is "Highlighted" when it is the current
		// zone, otherwise "Normal".
		if (!interactable) {
			SetState("Disabled");
		}
		else {
			SetState(isCurrentZone ? "Highlighted" : "Normal");
		}
	}
	
	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		if (interactable) {
			SetState("Pressed");
		}
		else {
			SetState("DisabledPressed");
		}
	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		// Restores the resting state from interactable and isCurrentZone before the base release
		// handling runs.
		UpdateState();
		base.OnPointerUp(eventData);
	}
	
	protected override void DoActualClick(PointerEventData eventData)
	{
		if (mapMenu != null) {
			mapMenu.ScrollToZone(zoneName);
		}
	}
	
	protected void SetState(string newState)
	{
		if (currentState != newState) 
		{
			buttonAnimator.Play(string.Empty);	//this blanking ensures the button state animations don't stack ontop of eachother if run back to back
			buttonAnimator.Play(newState);
			currentState = newState;
		}
	}
}
