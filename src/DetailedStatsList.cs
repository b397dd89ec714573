/*
 * Builds a filtered, flattened list of stats for one character, with one DetailedStatListItem row
 * per entry. UpdateList walks every group in order, applies the visibility list, stores the
 * surviving stats and the character, and then triggers the base refresh. InitListEntry looks up
 * each row by its index into that list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DetailedStatsList : ListBase 
{
    private StatCharacterJaltaria statCharacter;
    private List<StatBase.StatInfo> statList = new List<StatBase.StatInfo>();
    /// <summary>
    /// Counts only the filtered stats, not every stat passed in.
    /// </summary>
    public override int ListEntryCount
    {
        get
        {
            return statList.Count;
        }
    }

    public void UpdateList(List<StatBase.StatInfo[]> ListOfEntryLists, StatCharacterJaltaria statChar, List<CharacterStatDetailsUI.StatVisibility> visibilityList)
    {
        statCharacter = statChar;

        // A new list on each call means that stats filtered out earlier never linger.
        statList = new List<StatBase.StatInfo>();

        foreach(var list in ListOfEntryLists)
        {            
            foreach(var stat in list)
            {
                bool shouldShow = ShouldShowStat(stat.name, visibilityList);
                if(shouldShow)
                {
                    bool shouldShowAtZero = ShouldShowStatAtZero(stat.name, visibilityList);
                    // Zero-valued stats are dropped unless their entry sets showAtZero. An
                    // unlisted stat defaults to visible but hidden at zero, so an unlisted int
                    // stat of 0 is omitted. A value that is neither float nor int stays shown.
                    if (!shouldShowAtZero)
                    {
                        StatBase.StatValue statValue = statChar.GetStatValue(stat);
                        StatBase.StatFloatValue floatValue = statValue.GetAsFloat();
                        StatBase.StatIntValue intValue = statValue.GetAsInt();
                        if (floatValue != null)
                        {
                            shouldShow = (floatValue.FloatValue != 0.0f);
                        }
                        else if (intValue != null)
                        {
                            shouldShow = (intValue.IntValue != 0);
                        }
                    }

                    if (shouldShow)
                    {
                        statList.Add(stat);
                    }
                }
            }
        }

        UpdateList();
    }
        
    protected override void InitListEntry(ListItemBase listEntry, int index)
	{
		base.InitListEntry(listEntry, index);
        ((DetailedStatListItem)listEntry).Init(statList[index], statCharacter);	
	}

    protected bool ShouldShowStat(string statName, List<CharacterStatDetailsUI.StatVisibility> visibilityList)
    {
        // Only the first entry with a matching name counts, and a name absent from the list is
        // shown.
        for(int i = 0; i < visibilityList.Count; i++)
        {
            if(visibilityList[i].statName == statName)
            {
                return visibilityList[i].visible;
            }
        }

        return true;
    }

    protected bool ShouldShowStatAtZero(string statName, List<CharacterStatDetailsUI.StatVisibility> visibilityList)
    {
        for (int i = 0; i < visibilityList.Count; i++)
        {
            if (visibilityList[i].statName == statName)
            {
                return visibilityList[i].showAtZero;
            }
        }

        return false;
    }
}
