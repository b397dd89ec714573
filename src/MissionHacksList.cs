using System.Collections.Generic;

/// <summary>
/// The map's mission hacks: every level of every zone, so any level can be started from the map
/// (its Go button loads the selected one). Filled each time it is shown.
/// </summary>
public class MissionHacksList : ListBase
{
	public MissionHacksListItem selectedItem;

	private List<LevelLoader.ZoneDetails> entryZones = new List<LevelLoader.ZoneDetails>();
	private List<LevelDetails> entryLevels = new List<LevelDetails>();

	public override int ListEntryCount { get { return entryLevels.Count; } }

	void OnEnable()
	{
		Init();
		entryZones.Clear();
		entryLevels.Clear();
		foreach (LevelLoader.ZoneDetails zone in LevelLoader.Zones)
		{
			foreach (LevelDetails level in zone.levels)
			{
				entryZones.Add(zone);
				entryLevels.Add(level);
			}
		}
		selectedItem = null;
		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		((MissionHacksListItem)listEntry).Init(entryZones[index], entryLevels[index]);
	}

	protected override void OnListItemSelected(ListItemBase listItem)
	{
		if (selectedItem != null)
		{
			selectedItem.IsSelected = false;
		}
		selectedItem = listItem as MissionHacksListItem;
		if (selectedItem != null)
		{
			selectedItem.IsSelected = true;
		}
		base.OnListItemSelected(listItem);
	}
}
