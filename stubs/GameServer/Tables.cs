// Plain stand-in for the game's server: the client's data tables (Resources/), read as the client reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// What the commands compute from: items, prices, fighters, levels, relays, recipes, quests,
	/// achievements, sign-in rewards, loot chests and tables, vendors and design constants. A
	/// missing file reads as empty. CSV rows are split on commas, as the client's CsvReader does.
	/// </summary>
	public sealed class Tables
	{
		public readonly Dictionary<int, string[]> Items = new Dictionary<int, string[]>();      // InventoryDb row by id
		public readonly Dictionary<int, JsonObject> Characters = new Dictionary<int, JsonObject>(); // CharacterDb metas
		public readonly Dictionary<string, JsonObject> Levels = new Dictionary<string, JsonObject>();
		public readonly List<string[]> Relays = new List<string[]>();                           // level keys, by RelayModeID
		public readonly List<string[]> Recipes = new List<string[]>();                          // id, name, cost, products, components
		public readonly Dictionary<string, string> QuestRewards = new Dictionary<string, string>(); // DailyQuests id, Achievements key
		public readonly List<string[]> SignInRewards = new List<string[]>();                    // itemId, quantity, month, day
		public readonly List<string[]> Chests = new List<string[]>();                           // LootChestDb rows
		public readonly List<string> Vendors = new List<string>();
		public readonly JsonObject Constants;
		public readonly LootTables Loot;
		public readonly int StartingCharacterId;
		readonly JsonObject stats;

		public Tables(string resources)
		{
			foreach (string[] row in Csv(resources, "InventoryDb.csv", 1).Where(r => r.Length > 2))
			{
				int id;
				if (int.TryParse(row[1], out id))
				{
					Items[id] = row;
				}
			}
			stats = Read(resources, "InventoryStatsDb.json");
			foreach (var meta in Json.Get(Read(resources, "CharacterDb.json"), "metas") as JsonObject ?? new JsonObject())
			{
				Characters[Json.Int(Json.Get(meta.Value as JsonObject, "id"), -1)] = (JsonObject)meta.Value;
			}
			StartingCharacterId = Characters.Count == 0 ? 0 : Characters.Keys.Min();
			foreach (var zone in Read(resources, "LevelDb.json"))
			{
				foreach (JsonObject level in (Json.Get(zone.Value as JsonObject, "Levels") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
				{
					Levels[Json.Str(Json.Get(level, "key")) ?? string.Empty] = level;
				}
			}
			foreach (JsonObject relay in (Json.Get(Read(resources, "relayDb.json"), "RelayData") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
			{
				Relays.Add(relay.Where(x => x.Key.StartsWith("key", StringComparison.Ordinal)).Select(x => Json.Str(x.Value)).ToArray());
			}
			Recipes.AddRange(Csv(resources, "RecipeDb.csv", 1).Where(r => r.Length > 4));
			foreach (string[] row in Csv(resources, "DailyQuests.csv", 1).Concat(Csv(resources, "Achievements.csv", 1)).Where(r => r.Length > 5))
			{
				QuestRewards[row[2]] = row[5];
			}
			SignInRewards.AddRange(Csv(resources, "Daily_Sign_In_Rewards_DB.csv", 1).Where(r => r.Length > 3));
			Chests.AddRange(Csv(resources, "LootChestDb.csv", 2).Where(r => r.Length > 12));
			foreach (JsonObject vendor in (Json.Get(Read(resources, "VendorDb.json"), "vendors") as JsonArray ?? new JsonArray()).OfType<JsonObject>())
			{
				Vendors.Add(Json.Str(Json.Get(vendor, "id")));
			}
			Constants = Read(resources, "DesignConstants.json");
			Loot = new LootTables(Csv(resources, "LootTableDb.csv", 0), this);
		}

		static JsonObject Read(string resources, string file)
		{
			try
			{
				return JsonNode.Parse(File.ReadAllText(Path.Combine(resources, file))) as JsonObject ?? new JsonObject();
			}
			catch (Exception)
			{
				return new JsonObject();
			}
		}

		static IEnumerable<string[]> Csv(string resources, string file, int skip)
		{
			string path = Path.Combine(resources, file);
			string[] lines = File.Exists(path) ? File.ReadAllText(path).Replace("\r", string.Empty).Split('\n') : new string[0];
			return lines.Skip(skip).Where(x => x.Length > 0).Select(x => x.Split(','));
		}

		/// <summary>The item's type column (XP, MONEY, PREMIUM, STAMINA, CARD, ...); null for an unknown item.</summary>
		public string ItemType(int itemId)
		{
			string[] row;
			return Items.TryGetValue(itemId, out row) ? row[2] : null;
		}

		/// <summary>The first item of a type: the item a named reward ("money", "premium", "stamina") stands for.</summary>
		public int ItemOfType(string type)
		{
			return Items.Where(x => x.Value[2] == type).Select(x => x.Key).DefaultIfEmpty(-1).First();
		}

		/// <summary>An InventoryStatsDb stat's base value (its first number), 0 when absent.</summary>
		public int Stat(int itemId, string name)
		{
			JsonObject itemStats = Json.Get(Json.Get(stats, itemId.ToString()) as JsonObject, "stats") as JsonObject;
			return Json.Int((Json.Get(itemStats, name) as JsonArray)?.FirstOrDefault(), 0);
		}

		public int Constant(string name, int fallback)
		{
			return Json.Int(Json.Get(Constants, name), fallback);
		}

		/// <summary>"id:amount;id:amount" as RecipeReader reads it.</summary>
		public static IEnumerable<(int, int)> Pairs(string field)
		{
			foreach (string[] pair in field.Split(';').Where(x => x.Length > 0).Select(x => x.Split(':')))
			{
				yield return (int.Parse(pair[0]), int.Parse(pair[1]));
			}
		}

		/// <summary>
		/// A quest or achievement reward string as DailyQuests parses it ("money:500|3001:3|5678"),
		/// the named rewards as the items of their type.
		/// </summary>
		public IEnumerable<(int, int)> Rewards(string rewards)
		{
			foreach (string[] parts in rewards.Split('|').Select(x => x.Split(':')).Where(x => x.Length <= 2))
			{
				string name = parts[0].ToLowerInvariant();
				int id = name == "stamina" ? ItemOfType("STAMINA") : name == "money" ? ItemOfType("MONEY") : name == "premium" ? ItemOfType("PREMIUM") : int.Parse(parts[0]);
				yield return (id, parts.Length == 2 ? int.Parse(parts[1]) : 1);
			}
		}

		/// <summary>CharacterDb t1..t3 values of a tier (0..2).</summary>
		public JsonNode CharacterTier(int characterId, string prefix, string suffix, int tier)
		{
			JsonObject meta;
			return Characters.TryGetValue(characterId, out meta) ? Json.Get(meta, prefix + (tier + 1) + suffix) : null;
		}
	}
}
