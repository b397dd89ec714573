using UnityEngine;

public class LootChestMenuUI : BaseWindow
{
	
    public LootChestPanelBase[] lootChestPanels;

	public override void UpdateDisplay(string sceneKey)
	{
		base.UpdateDisplay(sceneKey);
		
		// i walks the panels and j walks the master list. Daily chests are skipped, so panels fill
		// with non-daily chests in list order until either runs out. Panels left over are not
		// initialized here.
		for(int i = 0, j = 0; i < lootChestPanels.Length && j < LootChest.masterLootChestList.Count; j++)
		{
			LootChestRecord record = LootChest.masterLootChestList[j];

			if(!record.dailyChest)
			{
                LootChestPanelBase panel = lootChestPanels[i];

                // Removing before adding keeps one handler per panel across repeated UpdateDisplay
                // calls.
                panel.OnLootChestResponse -= OnLootChestResponse;
                panel.OnLootChestResponse += OnLootChestResponse;

                panel.OnLootChestButtonClick -= OnLootChestButtonClick;
                panel.OnLootChestButtonClick += OnLootChestButtonClick;

                panel.Init(record);

                i++;
			}
		}
		
		TutorialManager.ShowTutorialIfNeeded(TutorialId.Chests, this, false);
	}

	private void OnLootChestButtonClick( LootChestPanelBase lootChestPanelClicked )
	{
		// disable all chest buttons till we get a response back from the server so that it's not inited twice
		foreach( LootChestPanelBase panel in lootChestPanels )
		{
			if (panel.openButton != null) 
			{
				panel.openButton.enabled = false;
				panel.openButton.interactable = false;
			}

		}

	}

    void OnLootChestResponse(LootChestRecord lootChestRecord, bool success)
    {
        if (success)
        {
            // The values are pushed before the window opens, so it can read them.
            PushVar(@"RIPTitleKey", @"chest_open_title");
            PushVar(@"RIPChestOrReward", true.ToString());
			PushVar(@"RIPItems", JsonUtils.DictToJSON(AccountManager.Instance.LastLootChestResults).ToString());

            //check if it is the daily chest or a regular chest
            if (lootChestRecord.name == @"oneADay")
            {
                OpenOther(@"ReceivedItemAlternate");
            }
            else
            {
                OpenOther(@"ReceivedItem");
            }
        }

        // re-enable the chest buttons since we no longer need to wait for a response from the server
		foreach( LootChestPanelBase panel in lootChestPanels )
		{
			if (panel.openButton != null) 
			{
				panel.openButton.enabled = true;
				panel.openButton.interactable = true;
			}
		}
    }
}
