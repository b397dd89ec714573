using UnityEngine.UI;

/// <summary>
/// Store row for one item for sale; the store list sets Item and the menu buys it when the row is
/// selected.
/// </summary>
public class StoreListItem : ListItemBase
{
	public Text itemName;

	protected StatItemJaltaria item;

	public StatItemJaltaria Item
	{
		get { return item; }
		set
		{
			item = value;
			if (itemName != null)
			{
				itemName.text = (item != null && item.LootItem != null) ? item.LootItem.name : string.Empty;
			}
		}
	}
}
