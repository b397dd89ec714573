using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Reads the recipe table: one recipe per row, "id,name,cost,products,components", where products
/// and components are "itemId:amount" pairs separated by ';' (e.g. "2001:1" and "3001:2;3002:1").
/// A row whose cost is not a number, such as the header, or whose pairs do not parse is skipped.
/// </summary>
public class RecipeReader : CsvReader
{
	const int ID_COL = 0;
	const int NAME_COL = 1;
	const int COST_COL = 2;
	const int PRODUCTS_COL = 3;
	const int COMPONENTS_COL = 4;

	public RecipeReader(string fileAsText)
		: base(fileAsText)
	{
	}

	public List<RecipeRecord> Process()
	{
		List<RecipeRecord> recipes = new List<RecipeRecord>();
		int lineNumber = 0;

		while (!EOF)
		{
			++lineNumber;
			string[] line = ReadRow();
			if (line == null || line.Length <= COMPONENTS_COL)
			{
				continue;
			}

			RecipeRecord recipe = new RecipeRecord();
			recipe.id = line[ID_COL].Trim();
			recipe.name = line[NAME_COL].Trim();
			if (!int.TryParse(line[COST_COL], out recipe.cost))
			{
				continue;
			}

			List<KeyValuePair<int, int>> products = ReadPairs(line[PRODUCTS_COL]);
			List<KeyValuePair<int, int>> components = ReadPairs(line[COMPONENTS_COL]);
			if (products == null || components == null)
			{
				Debug.LogWarning(string.Format("RecipeReader: bad item pair on line {0}", lineNumber));
				continue;
			}

			AddPairs(recipe.products, products);
			AddPairs(recipe.components, components);
			recipes.Add(recipe);
		}

		return recipes;
	}

	/// <summary>
	/// An item named twice gets the sum of its amounts.
	/// </summary>
	static void AddPairs(Dictionary<int, int> amounts, List<KeyValuePair<int, int>> pairs)
	{
		foreach (KeyValuePair<int, int> kv in pairs)
		{
			int amount;
			amounts.TryGetValue(kv.Key, out amount);
			amounts[kv.Key] = amount + kv.Value;
		}
	}

	/// <summary>
	/// Returns null when any pair fails to parse.
	/// </summary>
	static List<KeyValuePair<int, int>> ReadPairs(string field)
	{
		List<KeyValuePair<int, int>> pairs = new List<KeyValuePair<int, int>>();
		foreach (string pair in field.Split(';'))
		{
			if (pair.Trim().Length == 0)
			{
				continue;
			}

			string[] parts = pair.Split(':');
			int itemId, amount;
			if (parts.Length != 2 || !int.TryParse(parts[0], out itemId) || !int.TryParse(parts[1], out amount))
			{
				return null;
			}
			pairs.Add(new KeyValuePair<int, int>(itemId, amount));
		}
		return pairs;
	}
}
