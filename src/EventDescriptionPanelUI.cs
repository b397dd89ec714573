/*
 * Detail panel for a daily event. Init plays the transition animation and then fills title,
 * description, cost and launch button from the event; the Go button loads the event's level.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventDescriptionPanelUI : MonoBehaviour
{	
	public Text eventTitle;
	public UnityEngine.UI.Text eventDescription;
	public Text eventCost;
	public UnityEngine.UI.Text eventGo;
	public UnityEngine.UI.Button eventLaunchButton;
	public DailyEventsWindow parentWindow;
	public Animator transitionController;
	public string transitionAnimName = "EventDescriptionTransition";
	
	private EventManager.DisplayEvent displayedEvent;
	private LevelDetails levelDetails;

	// Use this for initialization
	public void Init (EventManager.DisplayEvent evt)
	{
		// The serialized animator takes precedence, and the panel's own Animator is only used when
		// none is set.
		Animator animToPlay = transitionController != null ? transitionController : GetComponent<Animator>();	
		if( animToPlay != null ) 
			animToPlay.Play(transitionAnimName);
		
		FillInFields(evt);
	}
	
	public void FillInFields(EventManager.DisplayEvent evt) 
	{
		displayedEvent = evt;
		if (displayedEvent != null) 
		{
			eventTitle.text = LocalizationManager.Instance.GetLocalizedString(displayedEvent.eventNameKey, displayedEvent.name);
			eventDescription.text = LocalizationManager.Instance.GetLocalizedString(displayedEvent.eventDescriptionKey, "--");

			// The launch button is shown only for campaign-map and endless events.
			eventLaunchButton.gameObject.SetActive(EventHasGoButton());
			if (EventHasGoButton()) 
			{
				// The level is looked up at MAX_DIFF; when it is missing, the cost shows "--" and
				// the button stays disabled.
				levelDetails = LevelLoader.GetLevelDetailsByKey(displayedEvent.levelKey, AccountManager.LevelDifficulty.MAX_DIFF);
				
				if (levelDetails != null) 
				{
					if (eventCost != null) 
						eventCost.text = levelDetails.staminaCost.ToString();
					
					// Enabled only while the event is inside its time window.
					eventLaunchButton.interactable =  displayedEvent.IsInTimeWindow();
				}
				else 
				{
					if (eventCost != null)
						eventCost.text = "--";
					
					eventLaunchButton.interactable = false;
				}
				
			}
		}
		else 
		{
			eventTitle.text = "--";
			eventDescription.text = "--";
			eventLaunchButton.gameObject.SetActive(false);
		}
	}

	public void OnGoClick() 
	{
		// The checks are repeated at click time because the time window may have closed since the
		// panel was filled.
		if (displayedEvent != null && displayedEvent.IsInTimeWindow() && EventHasGoButton() && levelDetails != null) 
		{
			// Disabled before loading so a second click cannot start the level twice.
			eventLaunchButton.interactable = false;
			LevelMeta.LoadLevel(levelDetails, null);
		}
	}
	
	bool EventHasGoButton() 
	{
		return displayedEvent.eventType == EventManager.EventMode.CAMPAIGN_MAP || displayedEvent.eventType == EventManager.EventMode.ENDLESS;
	}
	
	
}
