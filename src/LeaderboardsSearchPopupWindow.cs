/*
 * Search popup over the same leaderboard types as LeaderboardWindow. The typed text is stripped of
 * a few characters and sent as a search term, with the around-player and friends flags both false.
 * Results are sorted by edit distance from the term, and an error line appears when the term is
 * empty or nothing comes back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
using System.Collections.Generic;

public class LeaderboardsSearchPopupWindow : FriendsListWindowBase 
{
    public InputField searchInput;
    public Text errorText;

    protected string searchStr = string.Empty;

    public override void UpdateDisplay(string sceneKey)
    {
        FetchData(sceneKey);

        errorText.gameObject.SetActive(false);

        base.UpdateDisplay(sceneKey);
	}

    /// <summary>
    /// Drops every ^, ', \ and " from the input and writes the result back into the field, e.g.
    /// o'neil becomes oneil. If nothing is left the error text is shown and no request is sent.
    /// </summary>
    public void OnSearchClick()
    {
        StringBuilder outputStr = new StringBuilder();
        for (int iter = 0; iter < searchInput.text.Length; ++iter)
        {
            if (searchInput.text[iter] == '^' ||
                searchInput.text[iter] == '\'' ||
                searchInput.text[iter] == '\\' ||
                searchInput.text[iter] == '\"')
            {
                continue;
            }
            else
            {
                outputStr.Append(searchInput.text[iter]);
            }
        }
        searchStr = searchInput.text = outputStr.ToString();

        if (searchStr != null && searchStr != string.Empty)
        {
            DoUserListUpdate();
        }
        else
        {
            errorText.gameObject.SetActive(true);
            errorText.text = LocalizationManager.Instance.GetLocalizedString("key_no_search_term", "Please enter a search string.");
        }
    }

    /// <summary>
    /// Same three-way choice as LeaderboardWindow, but the around-player and friends flags are
    /// fixed at false and searchStr is passed as the search term.
    /// </summary>
    public override void DoUserListUpdate()
    {
        ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard"), 3.0f);

        friendsList.Clear();

        if (leaderboardType == LeaderboardManager.LeaderboardType.RELAY)
        {
            lastRequest = "GetRelayLeaderboard";
            ClientRequests.Instance.GetRelayLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, false, false, searchStr);
        }
        else if (levelKey != null && levelKey != string.Empty && levelDetails != null)
        {
            lastRequest = "GetLevelLeaderboard";
            ClientRequests.Instance.GetLevelLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, levelKey, false, false, searchStr);
        }
        else
        {
            lastRequest = "GetLeaderboard";
            ClientRequests.Instance.GetLeaderboard(LeaderboardRequestCallback, numLeaderboardEntriesToFetch, false, false, searchStr);
        }
    }

    /// <summary>
    /// Always sorts with a BestMatchComparer for the current term, whatever comparer the caller
    /// passed. Whether any results came back is judged by the child count of the list grid.
    /// </summary>
    public override void UpdateList(JSONObject friendsInfo, IComparer<LeaderboardUserMeta> compareFunc = null)
    {
        base.UpdateList(friendsInfo, new BestMatchComparer(searchStr));

        if (friendsList.listGrid.transform.childCount > 0)
        {
            errorText.gameObject.SetActive(false);
        }
        else
        {
            errorText.gameObject.SetActive(true);
            errorText.text = LocalizationManager.Instance.GetLocalizedString("key_no_search_results", "No results found.");
        }
    }

    /// <summary>
    /// Orders users by Levenshtein distance of their name from the term, smallest first: for term
    /// "ann", "ann" scores 0 and "anna" 1, so "ann" sorts first. Both distances are recomputed on
    /// each comparison.
    /// </summary>
    public class BestMatchComparer : IComparer<LeaderboardUserMeta>
    {
        protected string searchTerm = string.Empty;
        public BestMatchComparer(string _searchTerm)
        {
            searchTerm = _searchTerm;
        }

        int IComparer<LeaderboardUserMeta>.Compare(LeaderboardUserMeta x , LeaderboardUserMeta y)
        {
            int aDist = MathUtils.LevenshteinDistance(x.userName, searchTerm);
            int bDist = MathUtils.LevenshteinDistance(y.userName, searchTerm);

            Debug.Log(x.userName + ":" + aDist + " " + y.userName + ":" + bDist);

            return aDist.CompareTo(bDist);         
        }
    }
}
