/*
 * Parses loot-table records into tables of always-drop and weighted random entries, registers them
 * in two static dictionaries, and rolls loot from them with MatchedRandom. CreateLootTables sets
 * the order of calls: it resets the id counter, lets the reader build the tables (entries arrive
 * through AddItem), then FixupSubTableReferences fills both dictionaries and links each SubTable
 * to the table it names. The static lookups and rolls read those dictionaries, which are null
 * until that step runs. Rolling is recursive, since a SubTable runs its target's GenerateLoot, and
 * every quantity and pick draws from MatchedRandom's one shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class LootTable
{
	/// <summary>
	/// Token positions in a record; the constructors read the same positions by literal index.
	/// </summary>
	private const int TYPE_COL = 0;
	private const int NAME_COL = 1;
	private const int ID_COL = 2;
	private const int ALWAYS_DROP_COL = 3;
	private const int WEIGHT_COL = 4;
	private const int MIN_COL = 5;
	private const int MAX_COL = 6;
	private const int BONUS_WEIGHT_COL = 7;
	private const int MAX_WEIGHT_COL = 8;
	private const int LEVEL_WEIGHT_COL = 9;
	private const int KEY_LOOT_COL = 10;
	/// <summary>
	/// CreateLootTables resets this to 1, so ids count up from 1 in the order table records are
	/// constructed.
	/// </summary>
	private static int tableIdSeed = 1;
	/// <summary>
	/// The key is the name's string hash, so a later table whose name hashes the same replaces an
	/// earlier one.
	/// </summary>
	public static Dictionary<int, LootTable> masterLootTableDictByHash;
	public static Dictionary<int, LootTable> masterLootTableDictById;
	public string tableName;
	public int nameHash;
	public int tableId;
	private List<TableEntry> alwaysEntries = new List<TableEntry>();
	private List<TableEntry> randomEntries = new List<TableEntry>();
	public int minGenerate;
	public int maxGenerate;
	public bool valid;
	public ReadOnlyCollection<TableEntry> AlwaysEntries
	{
		get
		{
			return alwaysEntries.AsReadOnly();
		}
	}
	public ReadOnlyCollection<TableEntry> RandomEntries
	{
		get
		{
			return randomEntries.AsReadOnly();
		}
	}
	/// <summary>
	/// Needs at least seven tokens, with min at 5 and max at 6; a shorter record is left invalid
	/// without taking an id. Past that check the id is taken before parsing, so a record that then
	/// fails to parse still uses up a number.
	/// </summary>
	public LootTable(string[] tokens, int line)
	{
		if (tokens.Length <= 6)
		{
			valid = false;
			UnityEngine.Debug.LogWarning(string.Format("LootReader encountered a TABLE record on line: {0} which was missing it's min and max values.", line));
			return;
		}
		try
		{
			tableName = tokens[1];
			nameHash = tableName.GetHashCode();
			tableId = tableIdSeed++;
			MathUtils.SafeParseInt(tokens[5], out minGenerate, minGenerate);
			MathUtils.SafeParseInt(tokens[6], out maxGenerate, maxGenerate);
		}
		catch (FormatException e)
		{
			valid = false;
			UnityEngine.Debug.LogWarning(string.Format("LootReader encounter an exception on line: {0} parsing item values: {1}", line, e.ToString()));
			return;
		}
		valid = true;
	}
	/// <summary>
	/// Entries whose Valid() is false are dropped without a warning.
	/// </summary>
	public virtual void AddItem(TableEntry item)
	{
		if (item.Valid())
		{
			if (item.alwaysDrop)
			{
				alwaysEntries.Add(item);
			}
			else
			{
				randomEntries.Add(item);
			}
		}
	}
	/// <summary>
	/// Uses two passes so a SubTable can name a table that comes later in the list. An unmatched
	/// name leaves subTableRef null, and that entry then yields nothing.
	/// </summary>
	public static void FixupSubTableReferences(List<LootTable> lootTables)
	{
		masterLootTableDictByHash = new Dictionary<int, LootTable>();
		masterLootTableDictById = new Dictionary<int, LootTable>();
		foreach (LootTable table in lootTables)
		{
			masterLootTableDictByHash[table.nameHash] = table;
			masterLootTableDictById[table.tableId] = table;
		}
		foreach (LootTable table in lootTables)
		{
			foreach (LootTable.TableEntry entry in table.alwaysEntries)
			{
				LootTable.SubTable subTable = entry as LootTable.SubTable;
				if (subTable != null)
				{
					masterLootTableDictByHash.TryGetValue(subTable.tableName.GetHashCode(), out subTable.subTableRef);
				}
			}
			foreach (LootTable.TableEntry entry in table.randomEntries)
			{
				LootTable.SubTable subTable = entry as LootTable.SubTable;
				if (subTable != null)
				{
					masterLootTableDictByHash.TryGetValue(subTable.tableName.GetHashCode(), out subTable.subTableRef);
				}
			}
		}
	}
	public static void CreateLootTables(LootReader reader)
	{
		LootTable.tableIdSeed = 1;
		List<LootTable> tables = reader.Process();
		LootTable.FixupSubTableReferences(tables);
	}
	/// <summary>
	/// Returns -1 when no table with that name's hash is registered.
	/// </summary>
	public static int GetLootTableIdByName(string name)
	{
		LootTable table;
		if (LootTable.masterLootTableDictByHash.TryGetValue(name.GetHashCode(), out table) && table != null)
		{
			return table.tableId;
		}
		return -1;
	}
	/// <summary>
	/// An unknown id gives an empty list.
	/// </summary>
	public static List<LootTable.LootResult> RollLootTable(int tableId, int bonusMod = 0, int levelMod = 0)
	{
		List<LootTable.LootResult> loot = new List<LootTable.LootResult>();
		LootTable table;
		if (LootTable.masterLootTableDictById.TryGetValue(tableId, out table) && table != null)
		{
			table.GenerateLoot(ref loot, bonusMod, levelMod);
		}
		return loot;
	}
	/// <summary>
	/// Only always-drop entries are searched, and SubTable entries among them are skipped, not
	/// followed. Both outputs are -1 when no Item is found.
	/// </summary>
	public static int GetItemIdOfFirstLootEntryFromTable(int tableId, out int qty)
	{
		LootTable table;
		if (LootTable.masterLootTableDictById.TryGetValue(tableId, out table) && table != null)
		{
			foreach (LootTable.TableEntry entry in table.alwaysEntries)
			{
				LootTable.Item item = entry as LootTable.Item;
				if (item != null)
				{
					qty = item.minGenerate;
					return item.id;
				}
			}
		}
		qty = -1;
		return -1;
	}
	/// <summary>
	/// Collects every item id the table could drop, through sub-tables; an Item adds its id only if
	/// it is not already in the list.
	/// </summary>
	public void AddLootToList(ref List<int> loot)
	{
		foreach (LootTable.TableEntry entry in this.alwaysEntries)
		{
			entry.AddLootToList(ref loot);
		}
		foreach (LootTable.TableEntry entry in this.randomEntries)
		{
			entry.AddLootToList(ref loot);
		}
	}
	public bool DoesDropItem(int itemId)
	{
		foreach (LootTable.TableEntry entry in this.alwaysEntries)
		{
			if (entry.DoesDropItem(itemId))
			{
				return true;
			}
		}
		foreach (LootTable.TableEntry entry in this.randomEntries)
		{
			if (entry.DoesDropItem(itemId))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Always-drop entries go first, then pickCount distinct random entries are drawn by weight
	/// without replacement. The result is true whenever loot holds anything, including results
	/// already in the list passed in.
	/// </summary>
	public bool GenerateLoot(ref List<LootTable.LootResult> loot, int bonusMod = 0, int levelMod = 0)
	{
		foreach (LootTable.TableEntry entry in alwaysEntries)
		{
			entry.AddLootToList(ref loot, bonusMod, levelMod);
		}
		int remainingWeight = 0;
		// Range excludes its upper bound, hence the + 1: min 1 and max 3 give 1, 2 or 3 picks, and
		// with two random entries a 3 is clamped to 2.
		int pickCount = MatchedRandom.Range(this.minGenerate, this.maxGenerate + 1);
		if (pickCount > randomEntries.Count)
		{
			pickCount = randomEntries.Count;
		}
		// tmpUsed marks entries picked in this call and is cleared here, so each call starts with
		// every entry available.
		foreach (LootTable.TableEntry entry in this.randomEntries)
		{
			entry.tmpUsed = false;
			remainingWeight += entry.GetWeightWithBonus(bonusMod, levelMod);
		}
		for (int i = 0; i < pickCount; i++)
		{
			// Once only zero-weight entries remain, picking stops early, so a zero-weight entry is
			// never drawn.
			if (remainingWeight <= 0)
			{
				break;
			}
			// Walks the list subtracting unused weights. With weights 5, 3, 2 and a draw of 6: 6 ≥
			// 5 leaves 1, then 1 < 3 picks the second entry. Used entries are skipped without
			// subtracting, because their weight was already taken out of remainingWeight.
			int draw = MatchedRandom.Range(0, remainingWeight);
			int entryIndex = 0;
			LootTable.TableEntry tableEntry = this.randomEntries[entryIndex];
			int weightWithBonus = tableEntry.GetWeightWithBonus(bonusMod, levelMod);
			while (draw >= weightWithBonus || tableEntry.tmpUsed)
			{
				if (!tableEntry.tmpUsed)
				{
					draw -= weightWithBonus;
				}
				entryIndex++;
				tableEntry = this.randomEntries[entryIndex];
				weightWithBonus = tableEntry.GetWeightWithBonus(bonusMod, levelMod);
			}
			tableEntry.tmpUsed = true;
			remainingWeight -= weightWithBonus;
			tableEntry.AddLootToList(ref loot, bonusMod, levelMod);
		}
		return loot.Count > 0;
	}
	public class LootResultStats
	{
		public int itemId;
		public int bonusNeeded;
		public float cumulativeChance;
		public float chanceOfNot;
		public bool isKeyLoot;
		public LootResultStats(int _itemId)
		{
			this.itemId = _itemId;
			this.bonusNeeded = 65535;
			this.cumulativeChance = 0f;
			this.chanceOfNot = 1f;
			this.isKeyLoot = false;
		}
	}
	public struct LootResult
	{
		public int itemId;
		public int count;
		public LootResult(int id, int cnt)
		{
			this.itemId = id;
			this.count = cnt;
		}
		/// <summary>
		/// Both properties look the item up by id on every access.
		/// </summary>
		public LootItem LootItem
		{
			get
			{
				return global::LootItem.GetItemById(this.itemId);
			}
		}
		public StatItemJaltaria StatItem
		{
			get
			{
				return InventoryManager.GetItemById(this.itemId);
			}
		}
	}
	/// <summary>
	/// Holds the weight and flags shared by Item and SubTable; its own AddLootToList and
	/// DoesDropItem do nothing.
	/// </summary>
	public class TableEntry
	{
		public int weight;
		public float bonusWeight;
		public float levelWeight;
		public int maxWeight;
		public bool alwaysDrop;
		public bool keyLoot;
		public bool valid;
		public bool tmpUsed;
		/// <summary>
		/// Needs at least five tokens for the weight at index 4. Always-drop is true when column 3
		/// reads "true" in any letter case. Columns 7 to 10 are optional and keep their 0 or false
		/// defaults when absent.
		/// </summary>
		public TableEntry(string[] tokens, int line)
		{
			if (tokens.Length <= 4)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encountered a NONE record on line: {0} which was missing its weight value.", line));
				return;
			}
			try
			{
				MathUtils.SafeParseInt(tokens[4], out this.weight, 0);
				this.alwaysDrop = (tokens[3].ToUpper() == bool.TrueString.ToUpper());
				this.bonusWeight = 0f;
				this.levelWeight = 0f;
				this.maxWeight = 0;
				this.keyLoot = false;
				if (tokens.Length > 7)
				{
					MathUtils.SafeParseFloat(tokens[7], out this.bonusWeight, this.bonusWeight);
				}
				if (tokens.Length > 8)
				{
					MathUtils.SafeParseInt(tokens[8], out this.maxWeight, this.maxWeight);
				}
				if (tokens.Length > 9)
				{
					MathUtils.SafeParseFloat(tokens[9], out this.levelWeight, this.levelWeight);
				}
				if (tokens.Length > 10)
				{
					MathUtils.SafeParseBool(tokens[10], out this.keyLoot, this.keyLoot);
				}
			}
			catch (FormatException e)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encounter an exception on line: {0} parsing item values: {1}", line, e.ToString()));
				return;
			}
			this.valid = true;
		}
		/// <summary>
		/// Adds the truncated bonus and level terms to the base weight, floors the sum at 0, and
		/// caps it at maxWeight when that is positive. The 1E-05f nudge stops a product just under
		/// a whole number from truncating down. Example: weight 2, bonusWeight 0.5, bonusMod 3
		/// gives 2 + (int)1.50001 = 3.
		/// </summary>
		public int GetWeightWithBonus(int bonusMod, int levelMod)
		{
			int total = this.weight + (int)(this.bonusWeight * (float)bonusMod + 1E-05f) + (int)(this.levelWeight * (float)levelMod + 1E-05f);
			if (total <= 0)
			{
				return 0;
			}
			if (this.maxWeight > 0 && total > this.maxWeight)
			{
				return this.maxWeight;
			}
			return total;
		}
		/// <summary>
		/// Smallest bonusMod at which an entry without positive base weight reaches weight 1,
		/// ignoring levelWeight and maxWeight; otherwise 0. Example: weight -2, bonusWeight 0.5
		/// gives ceil(3 / 0.5) = 6, and GetWeightWithBonus(6, 0) is then -2 + 3 = 1.
		/// </summary>
		public int GetNeededBonusMod()
		{
			if (this.weight > 0 || this.bonusWeight <= 0f)
			{
				return 0;
			}
			return (int)Math.Ceiling((1f - (float)this.weight) / this.bonusWeight - 1E-05f);
		}
		public virtual bool Valid()
		{
			return this.valid;
		}
		public virtual void AddLootToList(ref List<LootTable.LootResult> loot, int bonusMod, int levelMod)
		{
		}
		public virtual void AddLootToList(ref List<int> loot)
		{
		}
		public virtual bool DoesDropItem(int itemId)
		{
			return false;
		}
	}
	public class Item : LootTable.TableEntry
	{
		public int id;
		public int minGenerate;
		public int maxGenerate;
		/// <summary>
		/// Adds the id from column 2 and the quantity range from columns 5 and 6; this can only set
		/// valid false, never true.
		/// </summary>
		public Item(string[] tokens, int line) : base(tokens, line)
		{
			if (tokens.Length <= 6)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encountered a ITEM record on line: {0} which was missing its min and max values.", line));
				return;
			}
			try
			{
				MathUtils.SafeParseInt(tokens[2], out this.id, this.id);
				MathUtils.SafeParseInt(tokens[5], out this.minGenerate, this.minGenerate);
				MathUtils.SafeParseInt(tokens[6], out this.maxGenerate, this.maxGenerate);
			}
			catch (FormatException e)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encounter an exception on line: {0} parsing item values: {1}", line, e.ToString()));
			}
		}
		public override bool Valid()
		{
			return this.valid && this.maxGenerate >= this.minGenerate && this.minGenerate >= 0;
		}
		/// <summary>
		/// Quantity is a roll over minGenerate..maxGenerate inclusive times a design constant
		/// chosen by id: 1, 1001 and 1501 each read their own, all other ids share one. Example:
		/// min 2, max 4, multiplier 3 give 6, 9 or 12.
		/// </summary>
		public override void AddLootToList(ref List<LootTable.LootResult> loot, int bonusMod, int levelMod)
		{
			int multiplier = 1;
			if (this.id == 1)
			{
				multiplier = AccountManager.GetDesignConstantInt("XPQuantityLootMultiplier", multiplier);
			}
			else if (this.id == 1001)
			{
				multiplier = AccountManager.GetDesignConstantInt("GameMoneyQuantityLootMultiplier", multiplier);
			}
			else if (this.id == 1501)
			{
				multiplier = AccountManager.GetDesignConstantInt("PremiumMoneyQuantityLootMultiplier", multiplier);
			}
			else
			{
				multiplier = AccountManager.GetDesignConstantInt("ItemQuantityLootMultiplier", multiplier);
			}
			loot.Add(new LootTable.LootResult(this.id, MatchedRandom.Range(this.minGenerate, this.maxGenerate + 1) * multiplier));
		}
		public override void AddLootToList(ref List<int> loot)
		{
			if (!loot.Contains(this.id))
			{
				loot.Add(this.id);
			}
		}
		public override bool DoesDropItem(int itemId)
		{
			return this.id == itemId;
		}
	}
	public class SubTable : LootTable.TableEntry
	{
		public int minGenerate;
		public int maxGenerate;
		public string tableName;
		public LootTable subTableRef;
		public SubTable(string[] tokens, int line) : base(tokens, line)
		{
			if (tokens.Length <= 6)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encountered a NONE record on line: {0} which was missing its weight value.", line));
				return;
			}
			try
			{
				MathUtils.SafeParseInt(tokens[5], out this.minGenerate, this.minGenerate);
				MathUtils.SafeParseInt(tokens[6], out this.maxGenerate, this.maxGenerate);
			}
			catch (FormatException e)
			{
				this.valid = false;
				global::UnityEngine.Debug.LogWarning(string.Format("LootReader encounter an exception on line: {0} parsing item values: {1}", line, e.ToString()));
			}
			// Assigned outside the try, so the name is kept even when the range fails to parse.
			this.tableName = tokens[1];
		}
		public override bool Valid()
		{
			return this.valid && this.maxGenerate >= this.minGenerate && this.minGenerate >= 0 && !string.IsNullOrEmpty(this.tableName);
		}
		/// <summary>
		/// Each roll is a full GenerateLoot of the target, always-drop entries included: min 1 and
		/// max 2 add its loot once or twice.
		/// </summary>
		public override void AddLootToList(ref List<LootTable.LootResult> loot, int bonusMod, int levelMod)
		{
			if (this.subTableRef == null)
			{
				return;
			}
			int rollCount = MatchedRandom.Range(this.minGenerate, this.maxGenerate + 1);
			for (int i = 0; i < rollCount; i++)
			{
				this.subTableRef.GenerateLoot(ref loot, bonusMod, levelMod);
			}
		}
		public override void AddLootToList(ref List<int> loot)
		{
			base.AddLootToList(ref loot);
			if (this.subTableRef == null)
			{
				return;
			}
			this.subTableRef.AddLootToList(ref loot);
		}
		public override bool DoesDropItem(int itemId)
		{
			return this.subTableRef != null && this.subTableRef.DoesDropItem(itemId);
		}
	}
}
