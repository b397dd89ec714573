// Plain stand-in for the game's server: the loot tables rolled with the account's seed, as the client rolls them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// The WELL512 generator the client's MatchedRandom runs, seeded from the account's "seed"
	/// (16 words and an index). The seed is stored as the client reads it back (a float per word),
	/// so a mission's rolls, replayed here from the same seed, give the loot the client showed.
	/// </summary>
	public sealed class Rng
	{
		readonly uint[] state = new uint[16];
		uint index;

		public Rng(JsonArray seed)
		{
			for (int i = 0; i < 16; i++)
			{
				state[i] = seed != null && seed.Count >= 17 ? (uint)Json.Number(seed[i], 0) : (uint)Random.Shared.Next(1 << 24);
			}
			index = seed != null && seed.Count >= 17 ? (uint)Json.Number(seed[16], 0) & 15u : 0u;
		}

		public JsonArray Seed()
		{
			JsonArray seed = new JsonArray();
			foreach (uint word in state)
			{
				seed.Add((uint)((float)word + float.Epsilon));
			}
			seed.Add(index);
			return seed;
		}

		uint Next()
		{
			uint a = state[index];
			uint c = state[(index + 13u) & 15u];
			uint b = a ^ c ^ (a << 16) ^ (c << 15);
			c = state[(index + 9u) & 15u];
			c ^= c >> 11;
			a = state[index] = b ^ c;
			uint d = a ^ ((a << 5) & 3661901092u);
			index = (index + 15u) & 15u;
			a = state[index];
			state[index] = a ^ b ^ d ^ (a << 2) ^ (b << 18) ^ (c << 28);
			return state[index];
		}

		/// <summary>max exclusive; a span of 1 or less gives min without drawing.</summary>
		public int Range(int min, int max)
		{
			return max - min <= 1 ? min : min + (int)(Next() % (uint)(max - min));
		}
	}

	/// <summary>
	/// LootTableDb as LootReader and LootTable read it: TABLE rows numbered from 1 in file order,
	/// each followed by its ITEM, SUBTABLE and NONE rows; always-drop entries, then a weighted pick
	/// of min..max random entries, each at most once.
	/// </summary>
	public sealed class LootTables
	{
		sealed class Entry
		{
			public string Kind;
			public int Id, Weight, Min, Max, MaxWeight;
			public float BonusWeight, LevelWeight;
			public string TableName;

			public int WeightWith(int bonus, int level)
			{
				int weight = Weight + (int)(BonusWeight * (float)bonus + 1E-05f) + (int)(LevelWeight * (float)level + 1E-05f);
				return weight <= 0 ? 0 : MaxWeight > 0 && weight > MaxWeight ? MaxWeight : weight;
			}
		}

		sealed class Table
		{
			public int Id, Min, Max;
			public readonly List<Entry> Always = new List<Entry>();
			public readonly List<Entry> Random = new List<Entry>();
		}

		readonly Dictionary<int, Table> byId = new Dictionary<int, Table>();
		readonly Dictionary<string, Table> byName = new Dictionary<string, Table>();
		readonly Tables tables;

		public LootTables(IEnumerable<string[]> rows, Tables tables)
		{
			this.tables = tables;
			Table current = null;
			int nextId = 1;
			foreach (string[] row in rows)
			{
				if (row[0] == "TABLE")
				{
					current = new Table();
					if (row.Length > 6)
					{
						current.Id = nextId++;
						current.Min = Int(row[5], 0);
						current.Max = Int(row[6], 0);
						byId[current.Id] = current;
						byName[row[1]] = current;
					}
				}
				else if (current != null && (row[0] == "ITEM" || row[0] == "SUBTABLE" || row[0] == "NONE") && row.Length > 4)
				{
					Entry entry = new Entry
					{
						Kind = row[0],
						Weight = Int(row[4], 0),
						BonusWeight = row.Length > 7 ? Float(row[7]) : 0f,
						MaxWeight = row.Length > 8 ? Int(row[8], 0) : 0,
						LevelWeight = row.Length > 9 ? Float(row[9]) : 0f,
						TableName = row[1],
					};
					if (row[0] != "NONE")
					{
						if (row.Length <= 6)
						{
							continue;
						}
						entry.Id = Int(row[2], 0);
						entry.Min = Int(row[5], 0);
						entry.Max = Int(row[6], 0);
						if (entry.Min > entry.Max || entry.Min < 0 || (row[0] == "SUBTABLE" && entry.TableName.Length == 0))
						{
							continue;
						}
					}
					(row[3].ToUpperInvariant() == "TRUE" ? current.Always : current.Random).Add(entry);
				}
			}
		}

		static int Int(string text, int fallback)
		{
			int value;
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		static float Float(string text)
		{
			float value;
			return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
		}

		/// <summary>The id of the named table; -1 when there is none.</summary>
		public int IdOf(string name)
		{
			Table table;
			return name != null && byName.TryGetValue(name, out table) ? table.Id : -1;
		}

		/// <summary>Adds the table's loot, (itemId, count) pairs, to results; an unknown table gives nothing.</summary>
		public void Roll(int tableId, int bonus, int level, Rng rng, List<(int, int)> results)
		{
			Table table;
			if (byId.TryGetValue(tableId, out table))
			{
				Generate(table, bonus, level, rng, results);
			}
		}

		void Generate(Table table, int bonus, int level, Rng rng, List<(int, int)> results)
		{
			foreach (Entry entry in table.Always)
			{
				Add(entry, bonus, level, rng, results);
			}
			int count = Math.Min(rng.Range(table.Min, table.Max + 1), table.Random.Count);
			HashSet<Entry> used = new HashSet<Entry>();
			int total = table.Random.Sum(x => x.WeightWith(bonus, level));
			for (int i = 0; i < count && total > 0; i++)
			{
				int draw = rng.Range(0, total);
				int at = 0;
				Entry entry = table.Random[at];
				while (draw >= entry.WeightWith(bonus, level) || used.Contains(entry))
				{
					if (!used.Contains(entry))
					{
						draw -= entry.WeightWith(bonus, level);
					}
					entry = table.Random[++at];
				}
				used.Add(entry);
				total -= entry.WeightWith(bonus, level);
				Add(entry, bonus, level, rng, results);
			}
		}

		void Add(Entry entry, int bonus, int level, Rng rng, List<(int, int)> results)
		{
			if (entry.Kind == "ITEM")
			{
				string multiplier = entry.Id == 1 ? "XPQuantityLootMultiplier" : entry.Id == 1001 ? "GameMoneyQuantityLootMultiplier" : entry.Id == 1501 ? "PremiumMoneyQuantityLootMultiplier" : "ItemQuantityLootMultiplier";
				results.Add((entry.Id, rng.Range(entry.Min, entry.Max + 1) * tables.Constant(multiplier, 1)));
			}
			else if (entry.Kind == "SUBTABLE" && byName.ContainsKey(entry.TableName))
			{
				int times = rng.Range(entry.Min, entry.Max + 1);
				for (int i = 0; i < times; i++)
				{
					Generate(byName[entry.TableName], bonus, level, rng, results);
				}
			}
		}
	}
}
