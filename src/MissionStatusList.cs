/*
 * Lists the legs of a relay by level key, marking the selected level, the current leg and levels
 * not yet unlocked for the current relay. UpdateList stores the keys and selection before
 * rebuilding, and the entry count follows the length of the key array.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionStatusList: ListBase
{
	public override int ListEntryCount { get { return levelKeys.Length; } }
	
	private string[] levelKeys = new string[0];
	private string selectedLevelKey = string.Empty;

	public void UpdateList(string[] levelKeys, string selectedLevelKey)
	{
		this.levelKeys = levelKeys;
		this.selectedLevelKey = selectedLevelKey;
		UpdateList();
	}
	
	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);

		var levelKey = levelKeys[index];
		((MissionStatusListItem)listEntry).Init(levelKey
												, (levelKey == selectedLevelKey)
		                                        , (RelayManager.GetCurrentLevelLegIndex() == index)
		                                        , index
		                                        , !RelayManager.GetLevelUnlockedForCurrentRelay(levelKey, selectedLevelKey));
	}
}
