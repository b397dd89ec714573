/*
 * Lists the level drop entries passed to UpdateList and gives each ListBase row its entry by
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LootDropSourcesList : ListBase
{
    private List<LevelLoader.LevelDropEntry> dropSourcesList = new List<LevelLoader.LevelDropEntry>();

	public override int ListEntryCount
	{
	    get { return dropSourcesList.Count; }
	}

	public void UpdateList(List<LevelLoader.LevelDropEntry> dropSources)
	{
        // Relay data is loaded on demand, only when the relayDb set is not already loaded, before
        // the list is rebuilt.
        if ( !StaticDataManager.IsDataLoaded( "relayDb" ) )
		{
            RelayManager.LoadRelayData();
		}
		
        // The caller's list is stored by reference, so later changes to it show up in this list.
        dropSourcesList = dropSources;

		UpdateList();
	}

	protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
		(listEntry as LootDropSourcesListEntry).Item = dropSourcesList[index]; 
	}
}
