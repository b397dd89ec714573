/*
 * A button marker that shows callToActionImage when the account has something new for its
 * actionType. It checks again when the account loads, when an inventory item is marked seen, and
 * when the vendors screen is visited.
 */
using UnityEngine;
using UnityEngine.UI;

//****************************************************************	
public class CallToActionButton : ButtonBase
{
	/// <summary>
	/// Some pairs are checked the same way: both jetpack entries use the JETPACK type and both
	/// accessory entries use ACCESSORY.
	/// </summary>
	public enum ActionType
	{
		LOOT_CHEST,
		DAILY_REWARD,
		EQUIPABLE,
		EQUIPABLE_JETPACK,
		EQUIPABLE_JETPACK_SUPER,
		EQUIPABLE_WEAPON,
		EQUIPABLE_ARMOR,
		EQUIPABLE_CORE,
		EQUIPABLE_ACCESSORY,
		EQUIPABLE_ACCESSORY2,
		EQUIPABLE_PET,
		BLUEPRINT,
		CHARACTER_UNLOCK,
		CHARACTER_UNLOCK_OR_EQUIPABLE,
		VENDOR,
		MAIL
	};

	public	ActionType	actionType;
	public	Image		callToActionImage;

	//****************************************************************	
	protected override void Start()
	{
		if (Application.isPlaying)
		{
			// Default to hiding it until the account is loaded
			callToActionImage.gameObject.SetActive(false);

			// Handlers are only hooked up at play time. OnDestroy removes all three, provided
			// AccountManager still exists.
			AccountManager.Instance.AddAccountLoadedCallback(OnAccountLoaded, true);
			AccountManager.Instance.OnInventoryItemMarkedSeen += OnInventoryItemMarkedSeen;
			AccountManager.Instance.OnVendorsScreenVisited += OnVendorsScreenVisited;
		}

		base.Start();
	}

	//****************************************************************	
	protected override void OnDestroy()
	{
		if (AccountManager.Instance != null)
		{
			AccountManager.Instance.RemoveAccountLoadedCallback(OnAccountLoaded);
			AccountManager.Instance.OnInventoryItemMarkedSeen -= OnInventoryItemMarkedSeen;
			AccountManager.Instance.OnVendorsScreenVisited -= OnVendorsScreenVisited;
		}

		base.OnDestroy();
	}

	//****************************************************************	
	public void OnVendorsScreenVisited()
	{
		// Leaving the vendors screen can change what is new, so the same check that runs on
		// account load runs again here.
		OnAccountLoaded();
	}

	//****************************************************************	
	public void OnInventoryItemMarkedSeen(int itemID)
	{
		// The item ID is not used, because any item marked seen may clear the flag for this
		// button's category.
		OnAccountLoaded();
	}

	//****************************************************************	
	private void OnAccountLoaded()
	{
		// Any action type without a case leaves this false, which hides the image.
		bool isAvailable = false;
		switch (actionType)
		{
			case ActionType.LOOT_CHEST:
				isAvailable = AccountManager.Instance.IsLootChestAvailable;
				break;
			case ActionType.DAILY_REWARD:
				isAvailable = AccountManager.Instance.IsDailyRewardAvailable;
				break;

			case ActionType.EQUIPABLE:
				isAvailable = AccountManager.Instance.IsNewEquipableAvailable;
				break;

			case ActionType.EQUIPABLE_JETPACK:
			case ActionType.EQUIPABLE_JETPACK_SUPER:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.JETPACK);
				break;

			case ActionType.EQUIPABLE_WEAPON:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.WEAPON);
				break;

			case ActionType.EQUIPABLE_ARMOR:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.ARMOR);
				break;

			case ActionType.EQUIPABLE_CORE:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.CORE);
				break;

			case ActionType.EQUIPABLE_ACCESSORY:
			case ActionType.EQUIPABLE_ACCESSORY2:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.ACCESSORY);
				break;

			case ActionType.EQUIPABLE_PET:
				isAvailable = AccountManager.Instance.NewEquipableAvailable(EquipableType.PET);
				break;

			case ActionType.BLUEPRINT:
				isAvailable = AccountManager.Instance.NewItemTypeAvailable(LootItem.ItemType.BLUEPRINT);
				break;

			case ActionType.CHARACTER_UNLOCK:
				isAvailable = AccountManager.Instance.AnyCharacterTierUnlockAvailable();
				break;

			case ActionType.CHARACTER_UNLOCK_OR_EQUIPABLE:
				// For example, with no tier unlock but a new equipable, the image still shows.
				isAvailable = AccountManager.Instance.AnyCharacterTierUnlockAvailable() || AccountManager.Instance.IsNewEquipableAvailable;
				break;

			case ActionType.MAIL:
				isAvailable = InGameMail.UnclaimedMailAvailable();
				break;

			case ActionType.VENDOR:
				isAvailable = VendorManager.Instance.NewVendorAvailable();
				break;
		}

		// The callbacks can fire after the image reference is cleared, so it is checked before
		// use.
		if (callToActionImage != null && callToActionImage.gameObject != null)
			callToActionImage.gameObject.SetActive(isAvailable);
	}
}
