using System.Collections.Generic;

/// <summary>
/// The settings page's announcer voice packs the player owns. The equipped pack's row is selected;
/// selecting another row equips that pack to the global slot (sent to the server when the settings
/// close).
/// </summary>
public class VoicePackList : ListBase
{
	private List<StatItemJaltaria> voicePacks = new List<StatItemJaltaria>();

	public override int ListEntryCount { get { return voicePacks.Count; } }

	public override ListItemBase UpdateList()
	{
		Init();
		voicePacks = new List<StatItemJaltaria>();
		foreach (KeyValuePair<StatItemJaltaria, int> kvp in AccountManager.Instance.Inventory)
		{
			if (kvp.Value > 0 && EquipableJaltaria.GetEquipTypeForItemID(kvp.Key.itemId) == EquipableType.ANNOUNCER_VOICE_PACK)
			{
				voicePacks.Add(kvp.Key);
			}
		}
		voicePacks.Sort(delegate(StatItemJaltaria a, StatItemJaltaria b) { return a.itemId.CompareTo(b.itemId); });

		return base.UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		StatItemJaltaria pack = voicePacks[index];
		StatItemListItem row = (StatItemListItem)listEntry;
		row.Item = pack;
		row.IsSelected = pack.itemId == GlobalEquipManager.EquippedIds[(int)GlobalEquipSlot.ANNOUNCER_VOICE_PACK];

		ButtonPreviewVoicePack previewButton = listEntry.GetComponentInChildren<ButtonPreviewVoicePack>();
		if (previewButton != null)
		{
			previewButton.Item = pack;
		}
	}

	protected override void OnListItemSelected(ListItemBase listItem)
	{
		StatItemListItem row = listItem as StatItemListItem;
		if (row != null && row.Item != null && GlobalEquipManager.EquipItemToSlot(row.Item.itemId, (int)GlobalEquipSlot.ANNOUNCER_VOICE_PACK))
		{
			foreach (ListItemBase item in listItems)
			{
				item.IsSelected = item == listItem;
			}
		}
		base.OnListItemSelected(listItem);
	}
}
