using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item stats of this game: the loot item it stands for, its charges and its store prices.
/// Inventories key their counts by this object; item lists sort it in its loot item's order.
/// </summary>
public class StatItemJaltaria : StatItem, IComparable
{
	public static readonly StatInfo chargesLabel = new StatInfo("charges", TypeCode.Int32);
	public static readonly StatInfo gamePriceLabel = new StatInfo("gamePrice", TypeCode.Int32);
	public static readonly StatInfo premiumPriceLabel = new StatInfo("premiumPrice", TypeCode.Int32);

	protected static readonly StatInfo[] statItemJaltariaEntries = {
		chargesLabel, gamePriceLabel, premiumPriceLabel,
	};

	[NonSerialized] public StatIntValue charges;
	[NonSerialized] public StatIntValue gamePrice;
	[NonSerialized] public StatIntValue premiumPrice;

	/// <summary>
	/// The loot item record this item stands for. Set by whoever creates the item.
	/// </summary>
	public LootItem LootItem { get; set; }

	public override void InitStats()
	{
		base.InitStats();
		AddStatEntries(statItemJaltariaEntries);
	}

	public override void CacheStats()
	{
		base.CacheStats();
		charges = GetIntStatValue(chargesLabel);
		gamePrice = GetIntStatValue(gamePriceLabel);
		premiumPrice = GetIntStatValue(premiumPriceLabel);
	}

	int IComparable.CompareTo(object obj)
	{
		StatItemJaltaria other = obj as StatItemJaltaria;
		return LootItem == null || other == null || other.LootItem == null ? 0 : ((IComparable)LootItem).CompareTo(other.LootItem);
	}
}
