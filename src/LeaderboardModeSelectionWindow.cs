/*
 * Lists leaderboards together with the player's rank on each. On every display update it clears
 * the list, asks LeaderboardManager which boards and level keys to show, requests ranks from the
 * server behind a waiting box, and fills the list from the reply. Selecting an entry pushes its
 * type, level key and event name as variables, then opens the "Leaderboard" window.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardModeSelectionWindow : BaseWindow
{
	public LeaderboardsList leaderboards;
	
	protected List<LeaderboardManager.LeaderboardMeta> boards;
	
	public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
	{	
		// Reward and event data are loaded only when not already loaded, and before the list is
		// initialised.
		if(!StaticDataManager.IsDataLoaded("JALTARIALeaderboardRewardsDB")) {
			LeaderboardManager.LoadLeaderboardRewardData();
		}   
		// The boards to show come from the events, so the event data is loaded too.
		if(!StaticDataManager.IsDataLoaded("EventDb")) {
			EventManager.LoadEventData();
		}

		leaderboards.Init();
		// Removing the handler before adding it means repeated Init calls leave exactly one
		// subscription.
		leaderboards.OnSelected -= HandleLeaderboardSelected;
		leaderboards.OnSelected += HandleLeaderboardSelected;
		base.Init(f, w, editorMode);
	}
	
	protected override void OnDestroy()
	{
		leaderboards.OnSelected -= HandleLeaderboardSelected;
		base.OnDestroy();
	}
	
	public override void UpdateDisplay(string sceneKey)
	{
		GetRanksAndDisplayOptions();
		base.UpdateDisplay(sceneKey);
	}
	
	protected void GetRanksAndDisplayOptions()
	{
		leaderboards.Clear();
		
		List<string> levelKeys = null;
		boards = LeaderboardManager.GetLeaderboardsToDisplay(out levelKeys);

		ModeManager.Instance.ShowWaitingBox(LocalizationManager.Instance.GetLocalizedString("key_loading_leaderboard", string.Empty), 3f);
		// levelKeys comes back through the out parameter. boards is kept in a field because the
		// callback writes ranks into these same entries.
		ClientRequests.Instance.GetRanks(RankRequestCallback, levelKeys.ToArray());
	}
	
	protected void RankRequestCallback(UnityEngine.WWW request, float timer)
	{
		// The box is hidden and the list is filled whether or not the request failed. On failure,
		// each board keeps the rank it already had.
		ModeManager.Instance.HideWaitingBox();
		
		// Check for errors
		if (ClientRequests.DidRequestError(request, timer, "GetRanks")) {
			Debug.LogError("ERROR: GetRanks failed, could not fetch rank data!");
		}
		else {
			JSONObject json = new JSONObject(request.text);
			if (json != null) {
				// A board with a level key reads its rank from the "LevelKeys" object under that
				// key. Otherwise, including when "LevelKeys" is absent, CAMPAIGN and RELAY boards
				// read the top-level "Campaign" and "Relay" fields. Any other board keeps its
				// rank.
				JSONObject levelData = json.GetField("LevelKeys");
				foreach (var meta in boards) {
					if (meta.levelKey != null && levelData != null) {
						meta.rank = JsonUtils.GetFieldIntFromJSON(levelData, meta.levelKey);
					}
					else if (meta.type == LeaderboardManager.LeaderboardType.CAMPAIGN) {
						meta.rank = JsonUtils.GetFieldIntFromJSON(json, "Campaign");
					}
					else if (meta.type == LeaderboardManager.LeaderboardType.RELAY) {
						meta.rank = JsonUtils.GetFieldIntFromJSON(json, "Relay");
					}
				}
			}
		}

		leaderboards.UpdateList(boards);
	}

	public void HandleLeaderboardSelected(ListItemBase selectedItem)
	{
		LeaderboardsListItem typedItem = selectedItem as LeaderboardsListItem;
		if (typedItem != null) {
			PushVar("SelectedLeaderboardType", typedItem.type.ToString());
			PushVar("SelectedLeaderboardLevelKey", typedItem.levelKey);
			// An empty string is pushed when the entry has no event.
			PushVar("SelectedLeaderboardEventName", typedItem.evt==null?string.Empty:typedItem.evt.name);
			OpenOther("Leaderboard");
		}
	}
}
