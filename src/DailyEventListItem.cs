/*
 * Shows one event row: name, description, mode label, optional icon and a countdown. Init stores
 * the event and fills the fixed texts. Update re-runs the countdown and active-image logic every
 * frame, so the row switches between its "begins" and "ends" wording and between locked and
 * unlocked looks while it stays on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyEventListItem : ListItemBase
{
	public Image selectedFrame;
	public Text eventName;
	public Text eventDescription;
	public Text eventCountdown;
	public Text eventType;
	public Image eventActiveImage;
	public Image eventInactiveImage;
	public Text countdownHeaderText;

	public Image eventIcon;
	public Material lockedMaterial;
	/// <summary>
	/// Tint applied to the icon while the event is outside its time window.
	/// </summary>
	public Color lockedTintColor = new Color(0.8f, 0.8f, 0.8f);
    private Color white = new Color(1.0f, 1.0f, 1.0f);

	public EventManager.DisplayEvent displayedEvent;

	public void Init(EventManager.DisplayEvent evt, bool selected = false)
	{
		displayedEvent = evt;
		eventName.text = LocalizationManager.Instance.GetLocalizedString(displayedEvent.eventNameKey, displayedEvent.name);
		eventDescription.text = LocalizationManager.Instance.GetLocalizedString(displayedEvent.eventDescriptionKey, "--");
		eventType.text = EventManager.GetEventModeString(displayedEvent.eventType);
		selectedFrame.gameObject.SetActive(selected);
		UpdateCountdown();
		UpdateActiveImages();

		// The prefab's sprite is kept when the event has no icon name or when the lookup finds
		// nothing.
		if (eventIcon != null && evt.iconName != null && evt.iconName != string.Empty)
		{
			Sprite itemSprite = LootItem.GetItemIconByName(evt.iconName);
			if (itemSprite != null)
			{
				eventIcon.sprite = itemSprite;
			}
		}
	}

	protected override void Update()
	{
		UpdateCountdown();
		UpdateActiveImages();
		base.Update();
	}

	private void UpdateCountdown()
	{
		// Rows with no event yet, or with unassigned optional text fields, are skipped.
		if (displayedEvent != null && eventCountdown != null && countdownHeaderText != null)
		{
			if (displayedEvent.IsInTimeWindow())
			{
				countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_active_countdown", "Event Ends:");
				eventCountdown.text = StringUtils.ToTimeString(displayedEvent.TimeTillEnding());
			}
			else
			{
				countdownHeaderText.text = LocalizationManager.Instance.GetLocalizedString("daily_event_inactive_countdown", "Event Begins:");
				eventCountdown.text = StringUtils.ToTimeString(displayedEvent.TimeTillActive());
			}
		}
	}

	private void UpdateActiveImages()
	{
		if (displayedEvent != null && eventActiveImage != null && eventInactiveImage != null)
		{
			if (displayedEvent.IsInTimeWindow())
			{
				eventActiveImage.gameObject.SetActive(true);
				eventInactiveImage.gameObject.SetActive(false);

				if (eventIcon != null)
				{
                    eventIcon.color = white;
					// Clearing the material undoes the lockedMaterial that was set while the event
					// was inactive.
					eventIcon.material = null;
				}
			}
			else
			{
				eventActiveImage.gameObject.SetActive(false);
				eventInactiveImage.gameObject.SetActive(true);

				if (eventIcon != null)
				{
					eventIcon.color = lockedTintColor;
					eventIcon.material = lockedMaterial;
				}
			}
		}
	}
}
