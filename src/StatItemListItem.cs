using UnityEngine;

/// <summary>
/// List row showing one item (StatItemJaltaria) with its loot icon. Assigning Item refreshes the
/// row through OnStatItemChanged, which subclasses extend.
/// </summary>
public class StatItemListItem : ListItemBase
{
	public RectTransform itemIconFrame;
	public GameObject lootIconPrefab;

	protected LootIcon lootIcon;
	protected StatItemJaltaria item;
	protected bool isSelected;

	public StatItemJaltaria Item
	{
		get { return item; }
		set
		{
			item = value;
			OnStatItemChanged();
		}
	}

	/// <summary>
	/// The selection is mirrored on the icon, so the icon can show it.
	/// </summary>
	public override bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			if (lootIcon != null)
			{
				lootIcon.IsSelected = value;
			}
		}
	}

	public override bool CanShowToolTip { get { return item != null; } }

	public override void DisplayToolTip()
	{
		if (lootIcon != null)
		{
			lootIcon.DisplayToolTip(GetComponent<RectTransform>());
		}
	}

	/// <summary>
	/// The loot item the icon shows; null when the row has no item.
	/// </summary>
	protected virtual LootItem GetItemForIcon()
	{
		return item != null ? item.LootItem : null;
	}

	/// <summary>
	/// The icon is made from lootIconPrefab on the first change and reused after that.
	/// </summary>
	protected virtual void OnStatItemChanged()
	{
		if (lootIcon == null && lootIconPrefab != null)
		{
			GameObject iconObj = Instantiate(lootIconPrefab) as GameObject;
			lootIcon = iconObj.GetComponent<LootIcon>();
		}

		if (lootIcon != null)
		{
			lootIcon.Init(GetItemForIcon(), itemIconFrame, isSelected);
		}
	}
}
