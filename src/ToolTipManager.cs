using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene object that shows one tooltip at a time: a panel with a text, placed at the anchor of
/// the icon or row that asked for it. The next touch closes it. It also holds the icon prefabs
/// that popups instantiate, and fills item description panels.
/// </summary>
public class ToolTipManager : MonoBehaviour
{
	public static ToolTipManager Instance { get; protected set; }

	public GameObject characterIconPrefab;
	public GameObject lootIconPrefab;

	public RectTransform toolTipPanel;
	public Text toolTipText;

	protected bool touchWasActive = false;

	public bool IsToolTipActive
	{
		get { return toolTipPanel != null && toolTipPanel.gameObject.activeSelf; }
	}

	void Awake()
	{
		Instance = this;
		if (toolTipPanel != null)
		{
			toolTipPanel.gameObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	void Update()
	{
		// The touch that opened the tooltip is still down when it appears; the next fresh touch
		// closes it.
		bool touchActive = InputUtils.TouchInputActive;
		if (IsToolTipActive && touchActive && !touchWasActive)
		{
			toolTipPanel.gameObject.SetActive(false);
		}
		touchWasActive = touchActive;
	}

	public void ShowToolTip(StatItemJaltaria item, RectTransform anchor)
	{
		if (item == null || item.LootItem == null) return;
		string text = item.LootItem.name;
		string description = GetDescription(item);
		if (!string.IsNullOrEmpty(description))
		{
			text += "\n" + description;
		}
		Show(text, anchor);
	}

	public void ShowToolTip(CharacterJaltaria character, RectTransform anchor)
	{
		if (character == null || character.Meta == null) return;
		CharacterMeta meta = character.Meta;
		string text = LocalizationManager.Instance.GetLocalizedString(meta.characterNameKey, meta.characterName);
		string description = LocalizationManager.Instance.GetLocalizedString(meta.characterDescriptionKey, string.Empty);
		if (!string.IsNullOrEmpty(description))
		{
			text += "\n" + description;
		}
		Show(text, anchor);
	}

	public void ShowToolTip(BotToolTipData bot, RectTransform anchor)
	{
		if (bot == null) return;
		string text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("tooltip_attacks_to_kill", "Attacks to kill: {0}", bot.numAttacksToKill);
		if (bot.isBoss)
		{
			text = LocalizationManager.Instance.GetLocalizedString("tooltip_boss", "Boss") + "\n" + text;
		}
		if (bot.isDeadly)
		{
			text += "\n" + LocalizationManager.Instance.GetLocalizedString("tooltip_deadly", "Deadly");
		}
		Show(text, anchor);
	}

	protected void Show(string text, RectTransform anchor)
	{
		if (toolTipPanel == null) return;
		if (toolTipText != null)
		{
			toolTipText.text = text;
		}
		if (anchor != null)
		{
			toolTipPanel.position = anchor.position;
		}
		toolTipPanel.gameObject.SetActive(true);
		toolTipPanel.SetAsLastSibling();
		touchWasActive = InputUtils.TouchInputActive;
	}

	protected static string GetDescription(StatItemJaltaria item)
	{
		if (item.LootItem == null || string.IsNullOrEmpty(item.LootItem.descriptionKey)) return string.Empty;
		return LocalizationManager.Instance.GetLocalizedString(item.LootItem.descriptionKey, string.Empty);
	}

	/// <summary>
	/// Fills a description panel: the fields named in settings get the item's name, description
	/// and required level. The panel (panelRect) and its content container keep their own layout.
	/// </summary>
	public static void ApplyToolTipSettings(ToolTipSettings settings, VerticalContentContainer contentContainer, StatItemJaltaria item, RectTransform panelRect)
	{
		if (settings == null || item == null || item.LootItem == null) return;
		if (settings.nameText != null)
		{
			settings.nameText.text = item.LootItem.name;
		}
		PopulateFreeFormDescription(settings.descriptionText, item);
		PopulateRequiredLevelField(settings.requiredLevelText, item);
	}

	// Hidden when the item needs no level.
	public static void PopulateRequiredLevelField(Text field, StatItemJaltaria item)
	{
		if (field == null) return;
		int level = (item != null && item.requiredLevel != null) ? item.requiredLevel.IntValue : 0;
		field.gameObject.SetActive(level > 0);
		field.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("required_level", "Required Level: {0}", level);
	}

	// Hidden when the item has no description.
	public static void PopulateFreeFormDescription(Text field, StatItemJaltaria item)
	{
		if (field == null) return;
		string description = (item != null) ? GetDescription(item) : string.Empty;
		field.gameObject.SetActive(!string.IsNullOrEmpty(description));
		field.text = description;
	}
}
