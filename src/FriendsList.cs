/*
 * Leaderboard list: it copies and sorts the supplied user entries, reports their count to the base
 * list, initializes each row from its entry and remembers the row that belongs to the local
 * account.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendsList : ListBase
{
   
    /// <summary>
    /// Cleared on each UpdateList and set again when InitListEntry builds the row for the local
    /// account; stays null if that account is not listed.
    /// </summary>
    public FriendListUserEntryListItem localUser;
    public Text noneText;

    private List<LeaderboardUserMeta> sortedUsers = new List<LeaderboardUserMeta>();
    
    public override int ListEntryCount
    {
        get { return sortedUsers.Count; }
    }
    
    public void UpdateList(List<LeaderboardUserMeta> userInfoMetas, System.Collections.Generic.IComparer<LeaderboardUserMeta> compareFunc = null)
    {
        localUser = null;
        // A new list is built each time, so the caller's list is never reordered.
        sortedUsers = new List<LeaderboardUserMeta>();      
        
        sortedUsers.AddRange(userInfoMetas);
        if (compareFunc == null)
            sortedUsers.Sort((LeaderboardUserMeta e1, LeaderboardUserMeta e2) => e1.rank.CompareTo(e2.rank));
        else
            sortedUsers.Sort(compareFunc);
        
        base.UpdateList();
        
        if( noneText != null )
            noneText.gameObject.SetActive(  sortedUsers.Count <= 0 );
    }

    protected override void InitListEntry(ListItemBase listEntry, int index)
    {
        base.InitListEntry(listEntry, index);
                       
        // The index matches the sorted order, so rows follow the sort chosen in UpdateList.
        LeaderboardUserMeta item = sortedUsers[index];
        ((FriendListUserEntryListItem)listEntry).Init(item);
        
        if (item.userAccountID == AccountManager.Instance.AccountID)
            localUser = (FriendListUserEntryListItem)listEntry;
    }
    
}
