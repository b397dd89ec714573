// Plain stand-in for the game's server: one stored account.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// User holds the account in the form AccountManager.FromJSON reads (keys as the client reads
	/// them). The rest is what only the server keeps.
	/// </summary>
	public sealed class Account
	{
		public const string TemporaryNamePrefix = "^^TEMPUSER^^";

		public readonly long Id;
		public JsonObject User;
		public readonly HashSet<long> Friends = new HashSet<long>();
		// Base64 ghost stream of the best run, by level key.
		public readonly Dictionary<string, string> Ghosts = new Dictionary<string, string>();
		public string FacebookId;
		public string GoogleId;
		public string ZenlefenId;
		public string ZenlefenPasswordHash;
		public readonly HashSet<string> PromoCodes = new HashSet<string>();

		public Account(long id)
		{
			Id = id;
		}

		/// <summary>
		/// A starting account: one fighter with its first tier unlocked and its default equipment,
		/// starting money and full stamina, nothing played yet.
		/// </summary>
		public static JsonObject NewUser(long id, string nameBase64, int startingCharacterId, JsonArray equipped)
		{
			JsonObject characters = new JsonObject();
			characters[startingCharacterId.ToString()] = Character(startingCharacterId, 0, equipped);
			return new JsonObject
			{
				["UserAccountID"] = id,
				["UserAccountName"] = nameBase64,
				["TestCategory"] = 0,
				["characters"] = characters,
				["selectedchar"] = startingCharacterId,
				["globalequipped"] = new JsonArray(),
				["inventory"] = new JsonObject(),
				["levels"] = new JsonObject(),
				["messages"] = new JsonObject(),
				["achievements"] = new JsonArray(),
				["relaymode"] = new JsonArray(),
				["gamemoney"] = 1000,
				["premiummoney"] = 100,
				["stamina"] = 100,
				["lastlogindate"] = Json.TimeText(DateTime.UtcNow),
			};
		}

		public static JsonObject Character(int characterId, int unlockedTier, JsonArray equipped)
		{
			return new JsonObject
			{
				["xp"] = 0,
				["selectedtier"] = unlockedTier,
				["unlockedtier"] = unlockedTier,
				["equipped"] = equipped,
				["characterid"] = characterId,
			};
		}

		public string Name
		{
			get { return Json.FromBase64(Json.Str(User["UserAccountName"])) ?? string.Empty; }
		}

		public int GetInt(string key)
		{
			return Json.Int(User[key], 0);
		}

		public void SetInt(string key, int value)
		{
			User[key] = value;
		}

		public JsonObject GetObject(string key)
		{
			JsonObject value = User[key] as JsonObject;
			if (value == null)
			{
				value = new JsonObject();
				User[key] = value;
			}
			return value;
		}

		/// <summary>The best score stored for a level, -1 when none.</summary>
		public int LevelScore(string levelKey)
		{
			JsonObject level = GetObject("levels")[levelKey] as JsonObject;
			return level == null ? -1 : Json.Int(Json.Get(level, "Score"), -1);
		}

		/// <summary>The ranking score: the sum of the stored level scores.</summary>
		public int RankingScore()
		{
			int total = 0;
			foreach (var level in GetObject("levels"))
			{
				total += Math.Max(0, Json.Int(Json.Get(level.Value as JsonObject, "Score"), 0));
			}
			return total;
		}

		/// <summary>The relay score: the sum of the stored relay leg scores.</summary>
		public int RelayScore()
		{
			int total = 0;
			JsonArray relay = User["relaymode"] as JsonArray;
			if (relay != null)
			{
				foreach (JsonNode leg in relay)
				{
					total += Math.Max(0, Json.Int(Json.Get(leg as JsonObject, "Score"), 0));
				}
			}
			return total;
		}

		public JsonObject SelectedCharacter()
		{
			JsonObject characters = GetObject("characters");
			return characters[GetInt("selectedchar").ToString()] as JsonObject ?? new JsonObject();
		}
	}
}
