/*
 * Binds a list of leaderboard entries to rows: UpdateList replaces the stored list and rebuilds,
 * and each row gets the type, level key, event and rank of the entry at its index.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardsList : ListBase
{
    private List<LeaderboardManager.LeaderboardMeta> leaderboards = new List<LeaderboardManager.LeaderboardMeta>();

    public override int ListEntryCount { get { return leaderboards.Count; } }

    public void UpdateList(List<LeaderboardManager.LeaderboardMeta> leaderboardsToDisplay)
    {
        leaderboards = leaderboardsToDisplay;

        UpdateList();
    }

    protected override void InitListEntry(ListItemBase listEntry, int index)
    {
        base.InitListEntry(listEntry, index);

        LeaderboardManager.LeaderboardMeta meta = leaderboards[index];

        ((LeaderboardsListItem)listEntry).Init(meta.type, meta.levelKey, meta.evt, meta.rank);
    }
}
