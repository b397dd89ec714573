/*
 * One row of the drop sources list: it shows a level name and, when clicked, loads that level or
 * explains why it is unavailable.
 */
using UnityEngine;
using UnityEngine.UI;

public class LootDropSourcesListEntry : ListItemBase
{
	public delegate void LootDropSourcesListEntryEvent();
    public static event LootDropSourcesListEntryEvent OnEntryClicked;
    
	public UnityEngine.UI.Text levelNameText;

    protected LevelLoader.LevelDropEntry item;

    public LevelLoader.LevelDropEntry Item
    {
        get
        {
 	       return item;
        }
        set
        {
            item = value;
            if (levelNameText != null)
            {
                // Entries that come from bots get a "(Bots) " prefix in front of the level's
                // display name.
                levelNameText.text = (item.fromBots ? "(Bots) " : string.Empty) + item.levelDetails.displayName;
            }
        }
    }
	
	public void OnButtonClicked()
	{
		int playerScore;
		bool played;
		int unavailableReason = LevelMeta.CheckLevelAvailability( item.levelDetails, out playerScore, out played);
		// OnEntryClicked fires, before the level starts loading, only when the check returns
		// Available; any other code goes to ShowNotAvailableReason along with the level.
		if( unavailableReason == (int)LevelMeta.AvailabilityCode.Available )
		{
			if (OnEntryClicked != null)
				OnEntryClicked();
			
			LevelMeta.LoadLevel(item.levelDetails);
		}
		else
		{
			LevelMeta.ShowNotAvailableReason( unavailableReason, item.levelDetails );
		}		
	}
} //end class
