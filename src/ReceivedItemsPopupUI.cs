/*
 * Shows a popup that lists items the player has just received. It reads a title key, a
 * chest-or-reward flag and item JSON from the UI state stored under the window's scene key.
 * UpdateDisplay drives the flow: FetchData parses those scene variables and calls SetData, which
 * fills the inventory list, configures the equip button and caches the Animator. The DoOpen
 * coroutine then plays a sound and, for chests or rewards, the chest animation, and only after
 * that reveals the hidden list. A daily quest claim event reruns UpdateDisplay, and OnDestroy pops
 * the stored item variable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReceivedItemsPopupUI : BaseWindow
{
	public Text titleText;
	public InventoryList itemList;
	public Text itemDescriptionText;
	public GameObject animatedLootChestParent;
	public SoundCue lootChestOpenSound;
	public SoundCue itemCraftedSound;
	public Button equipButton;
	/// <summary>
	/// Set in SetData and read by DoOpen to choose the chest sound and animation over the crafted
	/// sound.
	/// </summary>
	protected bool isLootChestOrDailyReward = false;
	/// <summary>
	/// Slot index passed to the equip window; -1 means no slot, and HandleEquipClick pushes only
	/// values of zero or more.
	/// </summary>
	protected int equipSlotToPush = -1;
	protected Animator animController = null;
	/// <summary>
	/// Limits the open sound to one play for the lifetime of this component, even when
	/// UpdateDisplay reruns after a daily quest claim.
	/// </summary>
	bool soundPlayed = false;

	/// <summary>
	/// Returns false as soon as any of the three scene variables is missing, so the title may
	/// already be set when a later key is absent. A flag value that does not parse as a bool leaves
	/// it false.
	/// </summary>
	public bool FetchData (string sceneKey)
	{
		Dictionary<string,string> sceneVars = UIStateManager.Instance.GetCurrentUIState(sceneKey);
		string stringValue = string.Empty;
		if (sceneVars.TryGetValue("RIPTitleKey", out stringValue) == false)
		{
			return false;
		}
		SetTitle(stringValue);

		string strBool = "false";
		if (sceneVars.TryGetValue("RIPChestOrReward", out strBool) == false)
		{
			return false;
		}
		bool isChestOrReward = false;
		bool.TryParse(strBool, out isChestOrReward);

		string itemsJSON;
		if (sceneVars.TryGetValue("RIPItems", out itemsJSON) == false)
		{
			return false;
		}
		// JsonUtils turns the parsed JSON into an item-id-to-count dictionary for SetData.
		JSONObject itemsDict = new JSONObject(itemsJSON, false);
		Dictionary<int, int> items = JsonUtils.JSONToDictII(itemsDict);
		SetData(items, isChestOrReward);

		return true;
	}
	
	/// <summary>
	/// Ids that InventoryManager cannot resolve are dropped without notice, so the list can show
	/// fewer entries than the input had.
	/// </summary>
	public void SetData(Dictionary<int, int> items, bool isLootChestOrDailyReward = false)
	{
		Dictionary<StatItemJaltaria, int> statItems = new Dictionary<StatItemJaltaria, int>();
		foreach (KeyValuePair<int, int> kvp in items)
		{
			StatItemJaltaria statItem = InventoryManager.GetItemById(kvp.Key);
			if (statItem != null)
			{
				statItems.Add(statItem, kvp.Value);
			}
		}

		SetData(statItems, isLootChestOrDailyReward);
	}

	public void SetData(Dictionary<StatItemJaltaria, int> statItems, bool isLootChestOrDailyReward = false)
	{
		if(itemDescriptionText != null)
		{
			// Each pass overwrites the text, so with several items the description ends up showing
			// the name of the last one enumerated.
			foreach (KeyValuePair<StatItemJaltaria, int> kvp in statItems)
			{
				itemDescriptionText.text = kvp.Key.LootItem.name;
			}
		}

		itemList.Init();
		itemList.UpdateList(statItems, EquipSlot.NONE, false, false);

		UpdateEquipButton(statItems);

		animController = GetComponent<Animator>();
		this.isLootChestOrDailyReward = isLootChestOrDailyReward;
		
		// Makes sure one pooled instance of each cue exists, so DoOpen can play either cue through
		// PlayPooledCue.
		SoundManager.Instance.EnsureSoundCueExistsInPool(lootChestOpenSound, 1);
		SoundManager.Instance.EnsureSoundCueExistsInPool(itemCraftedSound, 1);
	}
	
	public void SetTitle (string titleKey)
	{
		string str = LocalizationManager.Instance.GetLocalizedString(titleKey, string.Empty);
		titleText.text = str != string.Empty ? str : titleText.text;
	}
	
	/// <summary>
	/// Only the first equipable item chooses the slot, and the loop stops there; if no item is
	/// equipable, the button is disabled and hidden.
	/// </summary>
	private void UpdateEquipButton(Dictionary<StatItemJaltaria, int> statItems)
	{
		if (equipButton != null)
		{
			bool itemIsEquipable = false;

			foreach (KeyValuePair<StatItemJaltaria, int> kvp in statItems)
			{
				if (EquipableJaltaria.IsEquipable(kvp.Key.LootItem.id))
				{
					EquipSlot slot = EquipableJaltaria.GuessSlotForEquipable(kvp.Key.LootItem.id);
					equipSlotToPush = (int)((slot == EquipSlot.NONE) ? EquipSlot.NONE : slot);
					itemIsEquipable = true;
					break;
				}
			}
			
			equipButton.interactable = itemIsEquipable;
			equipButton.gameObject.SetActive(itemIsEquipable);
		}
	}

	/// <summary>
	/// Closes this popup before opening the Equip window, storing the guessed slot as a scene
	/// variable when one was found.
	/// </summary>
	public void HandleEquipClick()
	{
		OnClose();

		if (equipSlotToPush >= 0)
		{
			UIStateManager.Instance.PushCurrentSceneVar("EquipSlotsSelectedSlotIN", equipSlotToPush.ToString());
		}

		OpenOther("Equip");
	}
	
	void Start()
	{
		// Unsubscribing first means the handler is never registered twice.
		DailyQuests.OnDailyQuestEndClaim -= HandleDailyQuestEndClaim;
		DailyQuests.OnDailyQuestEndClaim += HandleDailyQuestEndClaim;
	}

	void OnDestroy()
	{
		DailyQuests.OnDailyQuestEndClaim -= HandleDailyQuestEndClaim;
		UIStateManager.Instance.PopCurrentSceneVar("RIPItems");
	}
	
	private void HandleDailyQuestEndClaim()
	{
		UpdateDisplay(this.factory.sceneKey);
	}
	
	/// <summary>
	/// When data is missing, the equip button is hidden and the slow-connection dialog starts, but
	/// the popup still opens. The list and description stay hidden until DoOpen reveals them.
	/// </summary>
	public override void UpdateDisplay (string sceneKey)
	{
		if(FetchData(sceneKey) == false && equipButton != null)
		{
			equipButton.gameObject.SetActive(false);
			ClientRequests.Instance.StartSlowConnectionDialog();
		}
		base.UpdateDisplay(sceneKey);
		
		itemList.gameObject.SetActive(false);
		if(itemDescriptionText != null)
		{
			itemDescriptionText.gameObject.SetActive(false);
		}
		
		StartCoroutine(DoOpen());
	}

	/// <summary>
	/// Reactivates the chest object that DoOpen hid after its animation, so it is visible again the
	/// next time the popup opens.
	/// </summary>
	public override void OnClose()
	{
		base.OnClose();
		animatedLootChestParent.SetActive(true);
	}
	
	/// <summary>
	/// For chests or rewards with an Animator, the chest object is shown only while the open state
	/// plays. The list appears only when it has at least one entry.
	/// </summary>
	IEnumerator DoOpen()
	{
		if (isLootChestOrDailyReward)
		{
			if (!soundPlayed)
			{
				SoundManager.Instance.PlayPooledCue(lootChestOpenSound);
				soundPlayed = true;
			}
			
			if(animController != null)
			{
				animatedLootChestParent.SetActive(true);				
				yield return StartCoroutine(PlayAndWaitForAnimatorState("ReceivedItemLootChestOpen"));
				animatedLootChestParent.SetActive(false);
			}
		}
		else
		{
			if (!soundPlayed)
			{
				SoundManager.Instance.PlayPooledCue(itemCraftedSound);
				soundPlayed = true;
			}
		}
		
		if (itemList.ListEntryCount > 0)
		{
			itemList.gameObject.SetActive(true);
			if(itemDescriptionText != null)
			{
				itemDescriptionText.gameObject.SetActive(true);
			}
		}
		yield return null;
	}
	
	/// <summary>
	/// The helper is set up before Play so it watches the state that Play starts; this coroutine
	/// resumes when the helper's Wait finishes.
	/// </summary>
	IEnumerator PlayAndWaitForAnimatorState(string stateName)
	{
		UIAnimationStateWaitHelper waiter = new UIAnimationStateWaitHelper();
		waiter.Setup(animController, stateName);
		animController.Play(stateName);
		yield return StartCoroutine(waiter.Wait());
	}
}
