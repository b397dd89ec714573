/*
 * Fills the side panel that describes the current relay and one of its levels. It shows the
 * localized relay name and description, the level name and effective bot level, key-loot and bot
 * previews, and whether the Next button appears locked. Start initialises both preview lists once.
 * Init can run on every refresh of the owning window, so it overwrites all text each time. Levels
 * are looked up at MAX_DIFF, and readiness comes from RelayManager for the current relay.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RelayInfoPanel : MonoBehaviour
{
	public Text relayNameText;
	public Text relayDescriptionText;
	public Text missionLevelText;
	public Text missionNameText;
	public LootPreviewList lootScroll;
	public BotPreviewList botScroll;
	public GameObject nextButtonLockedGroup;
	public GameObject nextButtonUnlockedGroup;
	public Button nextButton;
	public Image btnImage;
	public Animator transitionController;
	public string transitionAnimName = "EventDescriptionTransition";
	public Color nextButtonEnabledColor = Color.white;
	public Color nextButtonDisabledColor = Color.gray;

	public void Start()
	{
		lootScroll.Init();
		botScroll.Init();
	}

	public void Init(RelayManager.RelayInstance relay, string selectedLevelKey)
	{
		// Falls back to an Animator on the same GameObject when none is assigned.
		Animator anim = transitionController != null ? transitionController : GetComponent<Animator>();
		if ( anim != null )
		{
			anim.Play(transitionAnimName);
		}

		// The key doubles as the fallback text, so a missing translation shows the raw key.
		relayNameText.text = LocalizationManager.Instance.GetLocalizedString( relay.nameKey, relay.nameKey );
		relayDescriptionText.text = LocalizationManager.Instance.GetLocalizedString( relay.descKey, relay.descKey );
		
		LevelDetails lvlD = LevelLoader.GetLevelDetailsByKey(selectedLevelKey, AccountManager.LevelDifficulty.MAX_DIFF );
		
		// Cleared first so that a missing level does not leave the previous level's text behind.
		missionNameText.text = string.Empty;
		missionLevelText.text = string.Empty;
		
		if (lvlD != null)
		{
			if (missionNameText != null)
				missionNameText.text = lvlD.displayName;
			
			if(missionLevelText != null)
				missionLevelText.text = LocalizationManager.Instance.GetFormattedLocalizedStringWithArgs("mission_level",  string.Empty, lvlD.effectiveBotLevel.ToString() );
			
			UpdateLootPanel(lvlD);

			UpdateBotPanel(lvlD);
		}
		else
		{
			// The loot and bot previews keep their previous contents in this case.
			Debug.LogError("RelayInfoPanel :: Init - level not found:" + selectedLevelKey);
		}
		
		string error;
        // This is the two-argument overload, unlike the three-argument call made when Go is
        // clicked.
        bool goReady = RelayManager.GetLevelReadyToPlayInCurrentRelay(selectedLevelKey, out error);

		if (nextButtonLockedGroup != null)
			nextButtonLockedGroup.SetActive( !goReady );
		
		if (nextButtonUnlockedGroup != null)
			nextButtonUnlockedGroup.SetActive( goReady );

		// The colour follows the same readiness flag that switches the locked and unlocked groups.
		btnImage.color = goReady ? nextButtonEnabledColor : nextButtonDisabledColor;
	}

	/// <summary>
	/// Builds the preview from only those loot entries that are flagged as key loot and whose item
	/// id resolves to an item. With no stats, an empty list is sent, which clears the preview.
	/// </summary>
	private void UpdateLootPanel(LevelDetails lvlD)
	{
		List<LootTable.LootResultStats> lootList = new List<LootTable.LootResultStats>();
		
		// Only show the key loot items in preview
		Dictionary<int, LootTable.LootResultStats> lootStats = new Dictionary<int, LootTable.LootResultStats>();
        if (lvlD.effectiveLootTubeStats != null)
        {
            lootStats = lvlD.effectiveLootTubeStats;
        }
		
		if ( lootStats != null )
		{
			foreach(LootTable.LootResultStats stats in lootStats.Values)
			{
				StatItemJaltaria item = InventoryManager.GetItemById(stats.itemId);
				
				//in case of bad config data, don't add null items
				if (item != null && stats.isKeyLoot)
				{
					lootList.Add(stats);
				}
			}
		}
		
		lootScroll.UpdateList(lootList);
	}

	private void UpdateBotPanel(LevelDetails lvlD)
	{
		botScroll.UpdateList(lvlD.botStats, lvlD.effectiveBotLevel, lvlD);
	}
}
