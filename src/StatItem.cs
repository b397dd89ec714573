using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stat component of an inventory item: its id, the level needed to use it and its sale terms.
/// </summary>
public class StatItem : StatBase
{
	public static readonly StatInfo requiredLevelLabel = new StatInfo("requiredLevel", TypeCode.Int32);
	public static readonly StatInfo sellPriceLabel = new StatInfo("sellPrice", TypeCode.Int32);

	protected static readonly StatInfo[] statItemEntries = {
		requiredLevelLabel, sellPriceLabel,
	};

	public int itemId;
	public bool sellable = true;

	[NonSerialized] public StatIntValue requiredLevel;
	[NonSerialized] public StatIntValue sellPrice;

	public override void InitStats()
	{
		base.InitStats();
		AddStatEntries(statItemEntries);
	}

	public override void CacheStats()
	{
		base.CacheStats();
		requiredLevel = GetIntStatValue(requiredLevelLabel);
		sellPrice = GetIntStatValue(sellPriceLabel);
	}

	protected override void ConvertForward()
	{
		// No old storage arrays to convert for this class.
	}

	/// <summary>
	/// Reads "itemId" and "sellable".
	/// </summary>
	public override void ReadNonStatFieldsFromJSON(JSONObject json)
	{
		for (int i = 0; i < json.list.Count; i++)
		{
			string key = json.keys[i];
			JSONObject val = json.list[i];
			if (key == "itemId")
			{
				itemId = (int)val.n;
			}
			else if (key == "sellable")
			{
				sellable = val.b;
			}
		}
	}
}
