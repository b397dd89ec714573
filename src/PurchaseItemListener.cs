/*
 * Reacts to store purchases with the right follow-up UI. Character packs and pet bundles queue
 * reward popups on PopupWindowSequencer using AccountManager's latest unlock and loot results. The
 * thirty-day gem pack opens its own confirmation window. Voice packs and every other item show a
 * localized success message box.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseItemListener : MenuUIBase
{
	public string sceneKey;

	public int characterPackItemID = 1506;

	public int thirtyDayGemPackItemID = 1508;

	public int petBundleItemID = 1512;

	public override void Init()
	{
		// Removing before adding stops a repeated Init from subscribing twice.
		StoreManager.Instance.OnItemPurchased -= OnItemPurchased;
		StoreManager.Instance.OnItemPurchased += OnItemPurchased;
	}

	protected override void OnDestroy()
	{
		// The store may already be gone during teardown, so the handler is detached only if it
		// still exists.
		if (StoreManager.Instance != null)
		{
			StoreManager.Instance.OnItemPurchased -= OnItemPurchased;
		}
		base.OnDestroy();
	}

	private void OnItemPurchased(StatItemJaltaria item)
	{
		// Item ids are matched against the serialized fields, so the ids set in the inspector
		// override the defaults.
		if (item.itemId == characterPackItemID)
		{
			if (AccountManager.Instance.LastCharacterUnlockResults != null && AccountManager.Instance.LastCharacterUnlockResults.Count > 0)
			{
				// One FighterUnlock popup is queued per unlock result, each carrying that result's
				// JSON text. The sequencer shows them in order, before the chest popup queued
				// below.
				foreach (JSONObject value in AccountManager.Instance.LastCharacterUnlockResults.Values)
				{
					Dictionary<string, string> sceneVars = new Dictionary<string, string>
					{
						{
							"FighterUnlockTierChar",
							value.ToString()
						}
					};
					PopupWindowSequencer.Instance.PushPopup(new PopupWindowSequencer.PopupStackEntry("FighterUnlock", sceneVars));
				}
			}
			if (AccountManager.Instance.LastLootChestResults != null && AccountManager.Instance.LastLootChestResults.Count > 0)
			{
				// The loot results are serialized to JSON text because scene variables hold only
				// strings.
				Dictionary<string, string> sceneVars = new Dictionary<string, string>
				{
					{
						"RIPTitleKey",
						"msg_fighter_disks"
					},
					{
						"RIPChestOrReward",
						true.ToString()
					},
					{
						"RIPItems",
						JsonUtils.DictToJSON(AccountManager.Instance.LastLootChestResults).ToString()
					}
				};
				PopupWindowSequencer.Instance.PushPopup(new PopupWindowSequencer.PopupStackEntry("ReceivedItemCharacters", sceneVars));
			}
		}
		else if (item.itemId == thirtyDayGemPackItemID)
		{
			UIStateManager.Instance.PushWindow(sceneKey, "DailyGemPackPurchaseConfirmation");
		}
		else if (EquipableJaltaria.GetEquipTypeForItemID(item.itemId) == EquipableType.ANNOUNCER_VOICE_PACK)
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_voice_pack_purchase_success", "Purchase Successful!\n\nTo equip this Voice Pack, go to the Settings screen and select the Sound tab."), null, false);
		}
		else if (item.itemId == petBundleItemID)
		{
			if (AccountManager.Instance.LastLootChestResults != null && AccountManager.Instance.LastLootChestResults.Count > 0)
			{
				Dictionary<string, string> sceneVars = new Dictionary<string, string>
				{
					{
						"RIPTitleKey",
						"msg_pets_received"
					},
					{
						"RIPChestOrReward",
						true.ToString()
					},
					{
						"RIPItems",
						JsonUtils.DictToJSON(AccountManager.Instance.LastLootChestResults).ToString()
					}
				};
				PopupWindowSequencer.Instance.PushPopup(new PopupWindowSequencer.PopupStackEntry("ReceivedItemPets", sceneVars));
			}
		}
		else
		{
			MenuUIManager.Instance.ShowMsgBox(LocalizationManager.Instance.GetLocalizedString("msg_purchase_success", "Purchase Successful!"), null, false);
		}
	}

	private void Update()
	{
	}
}
