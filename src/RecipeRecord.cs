using System.Collections.Generic;

/// <summary>
/// One crafting recipe: pay cost in game money and the components to get the products. Both are
/// amounts keyed by item id.
/// </summary>
public class RecipeRecord
{
	public string id;
	public string name;
	public int cost;
	public Dictionary<int, int> products = new Dictionary<int, int>();
	public Dictionary<int, int> components = new Dictionary<int, int>();

	/// <summary>
	/// True for a recipe with an id, a name, a cost of 0 or more, at least one product and
	/// one component, positive amounts, and only items the item table knows.
	/// </summary>
	public bool Validate()
	{
		if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(name) || cost < 0)
		{
			return false;
		}

		if (products.Count == 0 || components.Count == 0)
		{
			return false;
		}

		foreach (KeyValuePair<int, int> kv in products)
		{
			if (kv.Value <= 0 || LootItem.GetItemById(kv.Key) == null)
			{
				return false;
			}
		}

		foreach (KeyValuePair<int, int> kv in components)
		{
			if (kv.Value <= 0 || LootItem.GetItemById(kv.Key) == null)
			{
				return false;
			}
		}

		return true;
	}
}
