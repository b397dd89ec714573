using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// InventoryListItem is an item that makes up the Inventory List
/// </summary>
public class InventoryListItem : StatItemListItem
{
	/// <summary>
	/// showSellValues determines whether sell value is displayed
	/// </summary>
	public bool ShowSellValues { get; protected set; }

	/// <summary>
	/// showCTA determines whether to play the call to action indicator animation
	/// </summary>
	public bool ShowCTA { get; protected set; }

	/// <summary>
	/// showUnequipButton determines whether to show the unequip button, shows only the icon if false
	/// </summary>
	public bool AllowUnequipButton { get; protected set; }

	/// <summary>
	/// contextSlot is the slot that the item shows inventory for
	/// </summary>
	public EquipSlot ContextSlot { get; protected set; }

	/// <summary>
	/// Count of the item
	/// </summary>
	public int Count {
		get {
			return count; 
		}
		set {
			count = value;
			// Shows as "x3" for a count of 3.
			if (itemCount != null) itemCount.text = "x"+count;
		}
	}

	public Text itemName;
	public Text itemCount;
	public Image itemSellCurrencyIcon;
	public Text itemSellValue;
	public Image callToActionmage;

	protected int count;

	/// <summary>
	/// Initializes the InventoryListItem based on passed parameters
	/// </summary>
	public virtual void Init(StatItemJaltaria item, bool showSellValues, int count = 1, bool selected=false, bool showCTA = true, EquipSlot contextSlot = EquipSlot.NONE, bool allowUnequipButton=false)
	{
		// Item is assigned last. OnStatItemChanged reads ShowSellValues and ShowCTA, so they must
		// hold their new values before the item changes.
		ContextSlot = contextSlot;
		ShowCTA = showCTA;
		ShowSellValues = showSellValues;
		Count = count;
		IsSelected = selected;
		AllowUnequipButton = allowUnequipButton;
		Item = item;
	}

	/// <summary>
	/// Called by various text setters if item updates
	/// </summary>
	protected override void OnStatItemChanged()
	{
		base.OnStatItemChanged();

		if (itemName != null) {
			if (item != null) {
				itemName.text = item.LootItem.name;
			}
			else {
				itemName.text = string.Empty;
			}
		}

		// Icon and value are toggled together, and only when both exist. The text is filled even
		// while hidden.
		if (itemSellCurrencyIcon != null && itemSellValue != null) {
			itemSellCurrencyIcon.gameObject.SetActive(ShowSellValues);
			itemSellValue.gameObject.SetActive(ShowSellValues);
			itemSellValue.text = Item.sellPrice.IntValue.ToString();
		}

		if (callToActionmage != null) {
			callToActionmage.gameObject.SetActive(ShouldShowCTA());
		}
	}

	public virtual bool ShouldShowCTA()
	{
		// The marker needs both the account's new flag and ShowCTA.
		return AccountManager.Instance.ItemIsNew(Item.itemId) && ShowCTA;
	}

}
