/*
 * Window form of the loot summary. UpdateDisplay stores the selected character as JSON, shows the
 * best score for replayable levels, totals the money in the saved loot, fills the scaling loot
 * list, then lets the base class finish. Next and back both close the window and load the menu
 * after a delay. Replay closes the window only when the level loads.
 */
using System;
using System.Collections.Specialized;
using UnityEngine;
using UnityEngine.UI;

public class LootSummaryWindow : BaseWindow
{
    protected Animator lootChestController;

    public ScalingLootList scrollingLootList;
	public UnityEngine.UI.Text bestScoreText;
	public UnityEngine.UI.Text goldText;
    public Button replayButton;

    public override void Init(BaseWindowFactory f, WindowStackEntry w, bool editorMode = false)
    {
        base.Init(f, w, editorMode);

        scrollingLootList.Init();
    }

	private void CheckTutorial()
	{
		TutorialManager.ShowTutorialIfNeeded(TutorialId.LootScreen, this );
	}

    protected void FetchData(string sceneKey)
    {
        CharacterJaltaria selectedCharacter = CharacterManager.Instance.SelectedCharacter;
        JSONObject jsonObj = selectedCharacter.ToJSON();
        string jsonStr = jsonObj.ToString();
        PushVar("CharacterTitleChar", jsonStr);
    }

	public override void UpdateDisplay(string sceneKey)
	{
        FetchData(sceneKey);

        LevelDetails lvl = LevelLoader.Level;

        replayButton.gameObject.SetActive(GameManager.ShowReplayButton());

        // A missing or non-replayable level hides the best score. A replayable one shows -- until
        // a positive stored score replaces it, so a score of 0 still shows --.
        if (lvl != null && lvl.replayable)
        {
            bestScoreText.gameObject.SetActive(true);
            bestScoreText.text = "--";

            Level.LevelStatus levelStats = AccountManager.Instance.GetLevelStatusForLevel(lvl.key);

            if (levelStats != null && levelStats.score > 0)
            {
                bestScoreText.text = levelStats.score.ToString();
            }
        }
        else
        {
           bestScoreText.gameObject.SetActive(false);
        }

        goldText.text = GetMoney().ToString();
		
        // Every rarity passes, as in LootSummary.
        BitVector32 rarityMask = new BitVector32(int.MaxValue);
        scrollingLootList.gameObject.SetActive(true);
        scrollingLootList.UpdateList(LootManager.Instance.SavedLootAsStatItems, rarityMask);

		base.UpdateDisplay( sceneKey );
	}

    public override void OnBackButton()
    {
        OnNextButtonClick();
    }

	public void OnNextButtonClick()
	{
		OnClose();

		//Defer loading the menu to make sure nothing else happens.  (Mainly an enemy spawn causing a crash.)
		GameManager.Instance.StartCoroutine(LevelLoader.LoadMenuDelayed(false, 0.5f));
	}
    
	public void HandleReplayClick()
	{
		// Success closes the window; failure leaves it open with a message and logs an analytics
		// entry.
		if (!LevelLoader.LoadLevel())
		{
            MenuUIManager.Instance.ShowMsgBox(LevelLoader.GetReplayErrorString());
			Analytics.LogAnalytic("Errors", "Type", "ReplayButtonFailed");
		}
        else
        {
            OnClose();
        }
	}

	/// <summary>
	/// Adds up count over saved loot entries of type MONEY; for example, entries of 100 and 50
	/// money with a card between them give 150.
	/// </summary>
	protected int GetMoney()
	{
		int money = 0;
		for (int i = 0; i < LootManager.Instance.SavedLoot.Count; i++)
		{
            LootTable.LootResult result = LootManager.Instance.SavedLoot[i];
            LootItem item = result.LootItem;
			if (item.type == LootItem.ItemType.MONEY)
			{
				money += LootManager.Instance.SavedLoot[i].count;
			}
		}

		return money;
	}
	
    public override void OnWindowShown()
    {
        base.OnWindowShown();
        // The tutorial check runs 0.2 seconds after the window is shown, through Invoke by method
        // name.
        Invoke("CheckTutorial",0.2f);
    }

} //end class
