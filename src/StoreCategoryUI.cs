using System;
using UnityEngine;

/// <summary>
/// A store tab: the kind of items it shows. The tab's button calls Selected.
/// </summary>
public class StoreCategoryUI : MonoBehaviour
{
	public LootItem.ItemType lootItemType = LootItem.ItemType.EQUIPABLE;

	/// <summary>
	/// NONE shows every item of lootItemType.
	/// </summary>
	public EquipableType equipableType = EquipableType.NONE;

	public event Action<StoreCategoryUI> OnSelected;

	public void Selected()
	{
		if (OnSelected != null)
		{
			OnSelected(this);
		}
	}
}
