// Plain stand-in for the game's server: the accounts it has made, and an answer to each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Keeps the accounts it makes (in memory) and answers each command ClientRequests sends: it
	/// does to the stored account what the client reads the reply for, computed from the request
	/// and the client's own data tables (Tables), and refuses what the account can't pay or hold
	/// with the answer the client has a text for. No rule the client doesn't show is added.
	/// Real-money purchases always answer unpaid. An unknown command answers 404.
	/// </summary>
	public sealed class CommandHandler
	{
		// The client's own defaults for the prices it shows from its design constants and fields.
		const int StaminaGems = 30;              // StaminaBuyCost
		const int StaminaBought = 100;           // StaminaMax
		const int GameMoneyStackGems = 30;       // GameMoneyBuyCost
		const int GameMoneyStackQuantity = 2000; // GameMoneyBuyQuantity
		const int MissionRestockGems = 50;       // LevelDetails.GetRestockCost
		const int RelayResetGems = 200;          // RelayRestockGemsCost
		const int RenameGems = 250;              // UpdateUserNameGemsCost (free for a temporary user)
		static readonly int[] ReviveGems = { 10, 20, 40 }; // GameManager.payToReviveGemCosts, by revives so far
		const int VendorSlots = 3;               // stock slots a vendor offers

		readonly Dictionary<long, Account> accounts = new Dictionary<long, Account>();
		readonly Dictionary<string, long> devices = new Dictionary<string, long>();
		readonly Dictionary<string, Func<Request, Account, (int, JsonNode)>> commands;
		readonly JsonObject dataVersions;
		readonly string resources;
		readonly Tables tables;
		readonly JsonObject standIn; // StandInData.json: the promo code and the new account's mail
		long nextAccountId = 1;

		/// <param name="resources">The data files the client reads (and GetStaticDataFiles serves).</param>
		public CommandHandler(JsonObject dataVersions, string resources)
		{
			this.dataVersions = dataVersions;
			this.resources = resources;
			tables = new Tables(resources);
			using (Stream data = typeof(CommandHandler).Assembly.GetManifestResourceStream("StandInData.json"))
			{
				standIn = JsonNode.Parse(data).AsObject();
			}
			commands = new Dictionary<string, Func<Request, Account, (int, JsonNode)>>
			{
				["ServerUpdate"] = ServerUpdate,
				["GetPlayer"] = AnswerAccount,
				["ResetAccount"] = ResetAccount,
				["UpdateSocialAutoLogins"] = AnswerEmpty,
				["GetStaticDataFiles"] = GetStaticDataFiles,
				["UpdateCharacter"] = UpdateCharacter,
				["UpdateGlobalEquipped"] = UpdateGlobalEquipped,
				["CharacterTierUnlocked"] = CharacterTierUnlocked,
				["UpdateTutorialStatus"] = UpdateTutorialStatus,
				["UpdateMissionStatus"] = UpdateMissionStatus,
				["UpdateUserName"] = UpdateUserName,
				["PayToRevive"] = (r, a) => Spend(a, "premiummoney", ReviveGems[Math.Clamp(Json.Int(r.Field("reviveCount"), 0), 0, ReviveGems.Length - 1)]) ? AnswerAccount(r, a) : Error(400, "not enough gems"),
				["BuyStamina"] = BuyStamina,
				["BuyGameMoney"] = BuyGameMoney,
				["BuyMissionStock"] = BuyMissionStock,
				["BuyRelayReset"] = BuyRelayReset,
				["PurchaseItem"] = PurchaseItem,
				["PurchaseItemFromVendor"] = PurchaseItemFromVendor,
				["SellItem"] = SellItem,
				["RefreshVendor"] = RefreshVendor,
				["GetVendorInventory"] = GetVendorInventory,
				["ConfirmIAP"] = (r, a) => Error(402, "not paid"),
				["ReceiptVerify"] = (r, a) => Error(402, "not paid"),
				["ClientTapjoy"] = (r, a) => Ok(new JsonObject { ["currency"] = 0 }),
				["UpdateApnToken"] = AnswerEmpty,
				["UpdateGcmToken"] = AnswerEmpty,
				["ReportBug"] = AnswerEmpty,
				["SendAnalytics"] = AnswerEmpty,
				["ClaimMail"] = ClaimMail,
				["MarkMailRead"] = MarkMailRead,
				["ClaimAchievement"] = (r, a) => ClaimQuest(r, a, r.Header("achievementKey") ?? string.Empty),
				["ClaimDailyQuest"] = (r, a) => ClaimQuest(r, a, r.HeaderInt("QuestID", -1).ToString()),
				["CraftRecipe"] = CraftRecipe,
				["ConsumeItem"] = ConsumeItem,
				["OpenLootChest"] = (r, a) => LootChest(r, a, false),
				["BuyLootChest"] = (r, a) => LootChest(r, a, true),
				["ClaimDailySignInReward"] = ClaimDailySignInReward,
				["PromoCode"] = PromoCode,
				["FindFriendByName"] = FindFriendByName,
				["AddFriendByUserID"] = (r, a) => ChangeFriend(r, a, true),
				["RemoveFriendByUserID"] = (r, a) => ChangeFriend(r, a, false),
				["GetFriendInfo"] = GetFriendInfo,
				["GetLeaderboard"] = (r, a) => Leaderboard(r, a, x => x.RankingScore(), "rankingScore", false),
				["GetLevelLeaderboard"] = (r, a) => Leaderboard(r, a, x => x.LevelScore(r.Header("LevelKey")), "levelScore", false),
				["GetRelayLeaderboard"] = (r, a) => Leaderboard(r, a, x => x.RelayScore(), "rankingScore", true),
				["GetUserLevelRank"] = (r, a) => Ok(new JsonObject { ["UserRank"] = RankOf(a, x => x.LevelScore(r.Header("LevelKey"))) }),
				["GetRanks"] = GetRanks,
				["GetReplayData"] = GetReplayData,
				["GetRandomReplayData"] = GetRandomReplayData,
				["GetPlayerByFacebook"] = GetPlayerByFacebook,
				["AttachFacebook"] = AttachFacebook,
				["CreateFacebookPlayer"] = CreateFacebookPlayer,
				["AttachDeviceByFacebook"] = AttachDeviceByFacebook,
				["CheckForGoogleSaves"] = AnswerAccount,
				["AttachDeviceByGoogle"] = AttachDeviceByGoogle,
				["ConnectDeviceByGoogle"] = ConnectDeviceByGoogle,
				["AttachDeviceByZenleFenLogin"] = AttachDeviceByZenleFenLogin,
				["ConnectDeviceByZenlefenLogin"] = ConnectDeviceByZenlefenLogin,
			};
		}

		/// <summary>The HTTP status and JSON body answering one request.</summary>
		public (int, JsonNode) Handle(Request request)
		{
			Func<Request, Account, (int, JsonNode)> command;
			if (!commands.TryGetValue(request.Command, out command))
			{
				return Error(404, "unknown command");
			}
			Account account = FindAccount(request);
			// Only GetPlayerByFacebook is sent without the device headers.
			if (account == null && request.Command != "GetPlayerByFacebook")
			{
				return Error(400, "no DeviceID");
			}
			return command(request, account);
		}

		/// <summary>
		/// The account named by ClientAccountID, else the one this DeviceID last used, else a new
		/// account for a new device.
		/// </summary>
		Account FindAccount(Request request)
		{
			string device = request.Header("DeviceID");
			Account account;
			long id;
			if (long.TryParse(request.Header("ClientAccountID"), out id) && accounts.TryGetValue(id, out account))
			{
				if (device != null)
				{
					devices[device] = id;
				}
				return account;
			}
			if (device == null)
			{
				return null;
			}
			if (devices.TryGetValue(device, out id))
			{
				return accounts[id];
			}
			account = new Account(nextAccountId++);
			account.User = NewUser(account.Id, Json.ToBase64(Account.TemporaryNamePrefix + account.Id));
			accounts.Add(account.Id, account);
			devices[device] = account.Id;
			return account;
		}

		#region Replies
		static (int, JsonNode) Ok(JsonNode body)
		{
			return (200, body);
		}

		static (int, JsonNode) Error(int status, string message)
		{
			return (status, new JsonObject { ["error"] = message });
		}

		static (int, JsonNode) AnswerEmpty(Request request, Account account)
		{
			return Ok(new JsonObject());
		}

		(int, JsonNode) AnswerAccount(Request request, Account account)
		{
			return Ok(AccountJson(account));
		}

		// A refusal the client shows by its localisation key (LootChest, DailyRewardManager).
		static (int, JsonNode) ChestError(string key)
		{
			return Ok(new JsonObject { ["lootchesterrorcode"] = key });
		}

		/// <summary>The account as the client reads it, with the server time and the current rank.</summary>
		JsonObject AccountJson(Account account)
		{
			JsonObject json = account.User.DeepClone().AsObject();
			json["currenttimeutc"] = Json.TimeText(DateTime.UtcNow);
			json["rankingscore"] = account.RankingScore();
			json["rank"] = RankOf(account, x => x.RankingScore());
			return json;
		}

		JsonObject LoginJson(Account account)
		{
			return new JsonObject
			{
				["UserAccountID"] = account.Id,
				["UserAccountName"] = Json.Str(account.User["UserAccountName"]),
				["User"] = AccountJson(account),
			};
		}

		static bool Spend(Account account, string balanceKey, int amount)
		{
			int balance = account.GetInt(balanceKey);
			if (amount < 0 || balance < amount)
			{
				return false;
			}
			account.SetInt(balanceKey, balance - amount);
			return true;
		}

		static void AddItems(Account account, int itemId, int count)
		{
			JsonObject inventory = account.GetObject("inventory");
			int total = Json.Int(inventory[itemId.ToString()], 0) + count;
			if (total > 0)
			{
				inventory[itemId.ToString()] = total;
			}
			else
			{
				inventory.Remove(itemId.ToString());
			}
		}

		// The selected fighter the request states, when the account has that fighter.
		static void StoreSelections(Request request, Account account)
		{
			JsonNode selected = Json.Get(request.Field("selections") as JsonObject, "SelectedChar");
			int id = Json.Int(selected, -1);
			if (id >= 0 && account.GetObject("characters").ContainsKey(id.ToString()))
			{
				account.SetInt("selectedchar", id);
			}
		}

		/// <summary>
		/// Adds an item as the client counts it (by its InventoryDb type): XP to the fighter named
		/// (else the selected one), coins, gems and energy to their balances, anything else to the
		/// inventory. received, when given, lists it as lastlootchestresults does.
		/// </summary>
		void Grant(Account account, int itemId, int count, int characterId, JsonObject received)
		{
			switch (tables.ItemType(itemId))
			{
				case "XP":
					JsonObject character = account.GetObject("characters")[characterId.ToString()] as JsonObject ?? account.SelectedCharacter();
					character["xp"] = Json.Int(character["xp"], 0) + count;
					break;
				case "MONEY":
					account.SetInt("gamemoney", account.GetInt("gamemoney") + count);
					break;
				case "PREMIUM":
					account.SetInt("premiummoney", account.GetInt("premiummoney") + count);
					break;
				case "STAMINA":
					account.User["stamina"] = Touch(account) + count;
					break;
				default:
					AddItems(account, itemId, count);
					break;
			}
			if (received != null)
			{
				received[itemId.ToString()] = Json.Int(received[itemId.ToString()], 0) + count;
			}
		}

		// Each [itemId, count] pair granted; the list of what came in (lastlootchestresults).
		JsonObject GrantAll(Account account, IEnumerable<(int, int)> items, int characterId)
		{
			JsonObject received = new JsonObject();
			foreach ((int id, int count) in items)
			{
				Grant(account, id, count, characterId, received);
			}
			account.User["lastlootchestresults"] = received.DeepClone();
			return received;
		}

		static IEnumerable<(int, int)> Pairs(JsonNode pairs)
		{
			return (pairs as JsonArray ?? new JsonArray()).OfType<JsonArray>().Where(x => x.Count >= 2).Select(x => (Json.Int(x[0], 0), Json.Int(x[1], 0)));
		}

		/// <summary>
		/// The energy the client shows (AccountManager.Stamina: the stored amount recharged since
		/// lastlogindate, up to StaminaMax), stored with the time now; a new day (as the client
		/// counts it from lastlogindate) clears the daily quest mask, as the client does.
		/// </summary>
		double Touch(Account account)
		{
			DateTime now = DateTime.UtcNow, last = Time(account.User["lastlogindate"]);
			double stamina = Json.Number(account.User["stamina"], 0);
			double max = Json.Number(Json.Get(tables.Constants, "StaminaMax"), 100);
			double recharge = (now - last).TotalSeconds / (60 * Json.Number(Json.Get(tables.Constants, "StaminaRechargeIntervalMinutes"), 10));
			if (stamina <= max && recharge > 0)
			{
				stamina = Math.Min(max, stamina + recharge);
			}
			if (NewInterval(now, last, 24 * 60 * 60))
			{
				account.User["dailyquestmask"] = 0;
			}
			account.User["stamina"] = stamina;
			account.User["lastlogindate"] = Json.TimeText(now);
			return stamina;
		}

		static DateTime Time(JsonNode node)
		{
			DateTime time;
			return DateTime.TryParse(Json.Str(node), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time) ? time : DateTime.MinValue;
		}

		/// <summary>AccountManager.TimeStampIsInNewInterval: test falls in a later interval, counted from the client's epoch, than last.</summary>
		static bool NewInterval(DateTime test, DateTime last, double seconds)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
			return (long)(test - epoch).TotalSeconds / (long)seconds > (long)(last - epoch).TotalSeconds / (long)seconds;
		}

		// A time-divisor design constant as the client applies it to a chest's or reward's delays.
		double TimeMod(string divisor)
		{
			double value = Json.Number(Json.Get(tables.Constants, divisor), 1);
			return value == 0 ? 1 : 1 / value;
		}

		/// <summary>
		/// A starting account (Account.NewUser) and what the server gives it: the loot seed, the
		/// fighter's default equipment held in the inventory, the vendors' stock, and the mail of
		/// the stand-in's data.
		/// </summary>
		JsonObject NewUser(long id, string nameBase64)
		{
			JsonObject user = Account.NewUser(id, nameBase64, tables.StartingCharacterId, DefaultEquipment(tables.StartingCharacterId, 0));
			Account account = new Account(id) { User = user };
			Rng rng = new Rng(null);
			Hold(account, (JsonArray)account.SelectedCharacter()["equipped"]);
			JsonObject vendors = account.GetObject("vendors");
			foreach (string vendor in tables.Vendors)
			{
				vendors[vendor] = new JsonObject { ["openTime"] = Json.TimeText(DateTime.UtcNow), ["inventory"] = VendorStock(rng) };
			}
			user["seed"] = rng.Seed();
			JsonObject messages = account.GetObject("messages");
			foreach (JsonObject mail in (standIn["mail"] as JsonArray).OfType<JsonObject>())
			{
				int messageId = messages.Count + 1;
				messages[messageId.ToString()] = new JsonObject
				{
					["messageid"] = messageId,
					["claimed"] = false,
					["read"] = 0,
					["messagetype"] = 0,
					["sentdate"] = Json.TimeText(DateTime.UtcNow),
					["subject"] = Json.ToBase64(Json.Str(mail["subject"])),
					["message"] = Json.ToBase64(Json.Str(mail["message"])),
					["items"] = (mail["items"] ?? new JsonArray()).DeepClone(),
				};
			}
			return user;
		}

		// CharacterDb's t1DefEquipped .. t3DefEquipped.
		JsonArray DefaultEquipment(int characterId, int tier)
		{
			return (tables.CharacterTier(characterId, "t", "DefEquipped", tier)?.DeepClone() as JsonArray) ?? new JsonArray();
		}

		// One of each equipped item the account doesn't hold yet (not the hidden ones, which the
		// client keeps out of the inventory), so equipping and crafting find them held.
		void Hold(Account account, JsonArray equipped)
		{
			foreach (int id in equipped.Select(x => Json.Int(x, 0)).Where(x => x != 0 && tables.ItemType(x) != null && tables.ItemType(x) != "ITEM_HIDDEN"))
			{
				if (Json.Int(account.GetObject("inventory")[id.ToString()], 0) < 1)
				{
					AddItems(account, id, 1);
				}
			}
		}

		// A rolled number of the account's loot seed; the seed moves on.
		T WithRng<T>(Account account, Func<Rng, T> roll)
		{
			Rng rng = new Rng(account.User["seed"] as JsonArray);
			T result = roll(rng);
			account.User["seed"] = rng.Seed();
			return result;
		}
		#endregion

		#region Account
		(int, JsonNode) ServerUpdate(Request request, Account account)
		{
			Touch(account);
			return Ok(new JsonObject
			{
				["User"] = AccountJson(account),
				["DataVersions"] = dataVersions.DeepClone(),
			});
		}

		/// <summary>
		/// Each data key the client names in a header (its value the client's version) whose version
		/// here is higher: {"<key>": {"FileName", "Version", "Data": Base64 of the file}}.
		/// </summary>
		(int, JsonNode) GetStaticDataFiles(Request request, Account account)
		{
			JsonObject files = new JsonObject();
			foreach (var version in dataVersions)
			{
				int serverVersion = Json.Int(version.Value, 0);
				int clientVersion = request.HeaderInt(version.Key, int.MaxValue);
				string path = serverVersion > clientVersion ? DataFile(version.Key) : null;
				if (path != null)
				{
					files[version.Key] = new JsonObject
					{
						["FileName"] = Path.GetFileName(path),
						["Version"] = serverVersion,
						["Data"] = Convert.ToBase64String(File.ReadAllBytes(path)),
					};
				}
			}
			return Ok(files);
		}

		// The data file of a key: its name before the first '.', without '_', is the key.
		string DataFile(string dataKey)
		{
			if (!Directory.Exists(resources))
			{
				return null;
			}
			return Directory.GetFiles(resources).FirstOrDefault(path => Path.GetFileName(path).Split('.')[0].Replace("_", "") == dataKey);
		}

		// Back to a starting account, keeping its id and name.
		(int, JsonNode) ResetAccount(Request request, Account account)
		{
			account.User = NewUser(account.Id, Json.Str(account.User["UserAccountName"]));
			account.Ghosts.Clear();
			account.PromoCodes.Clear();
			return AnswerAccount(request, account);
		}

		(int, JsonNode) UpdateUserName(Request request, Account account)
		{
			string newNameBase64 = Json.Str(Json.Get(request.Field("usr") as JsonObject, "NewUserName"));
			string newName = Json.FromBase64(newNameBase64);
			if (string.IsNullOrWhiteSpace(newName))
			{
				return Error(400, "bad user name");
			}
			int cost = account.Name.StartsWith(Account.TemporaryNamePrefix, StringComparison.Ordinal) ? 0 : RenameGems;
			if (!Spend(account, "premiummoney", cost))
			{
				return Error(400, "not enough gems");
			}
			account.User["UserAccountName"] = Json.ToBase64(newName);
			return Ok(new JsonObject
			{
				["NewUserName"] = Json.ToBase64(newName),
				["PremiumMoney"] = account.GetInt("premiummoney"),
				["RankingScore"] = account.RankingScore(),
				["Rank"] = RankOf(account, x => x.RankingScore()),
			});
		}

		(int, JsonNode) UpdateCharacter(Request request, Account account)
		{
			JsonObject sent = request.Field("character") as JsonObject;
			if (request.CharacterId < 0 || sent == null)
			{
				return Error(400, "no character");
			}
			int tier = Json.Int(Json.Get(sent, "UnlockedTier"), -1);
			JsonObject character = Account.Character(request.CharacterId, tier, DefaultEquipment(request.CharacterId, tier));
			character["xp"] = Json.Int(Json.Get(sent, "XP"), 0);
			character["selectedtier"] = Json.Int(Json.Get(sent, "SelectedTier"), 0);
			JsonArray equipped = Json.Get(sent, "equipped") as JsonArray;
			if (equipped != null)
			{
				character["equipped"] = equipped.DeepClone();
			}
			account.GetObject("characters")[request.CharacterId.ToString()] = character;
			StoreSelections(request, account);
			return AnswerAccount(request, account);
		}

		(int, JsonNode) UpdateGlobalEquipped(Request request, Account account)
		{
			JsonArray equipped = request.Field("globalequipped") as JsonArray;
			if (equipped == null)
			{
				return Error(400, "no globalequipped");
			}
			account.User["globalequipped"] = equipped.DeepClone();
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// The tier's cards and coins (CharacterDb) are charged; the fighter's equipment takes the
		/// tier's defaults where it holds hidden or unknown items, as CharacterJaltaria.UnlockTier does.
		/// </summary>
		(int, JsonNode) CharacterTierUnlocked(Request request, Account account)
		{
			int tier = Json.Int(request.Field("tier"), -1);
			if (request.CharacterId < 0 || tier < 0 || !tables.Characters.ContainsKey(request.CharacterId))
			{
				return Error(400, "no character or tier");
			}
			JsonObject characters = account.GetObject("characters");
			JsonObject character = characters[request.CharacterId.ToString()] as JsonObject ?? Account.Character(request.CharacterId, -1, new JsonArray());
			if (tier > Json.Int(character["unlockedtier"], -1))
			{
				int cardItem = Json.Int(Json.Get(tables.Characters[request.CharacterId], "charCardItemId"), -1);
				int cards = Json.Int(tables.CharacterTier(request.CharacterId, "t", "UnlockReq", tier), 0);
				int coins = Json.Int(tables.CharacterTier(request.CharacterId, "t", "UnlockCost", tier), 0);
				if (Json.Int(account.GetObject("inventory")[cardItem.ToString()], 0) < cards || !Spend(account, "gamemoney", coins))
				{
					return Error(400, "not enough cards or coins");
				}
				AddItems(account, cardItem, -cards);
				JsonArray equipped = DefaultEquipment(request.CharacterId, tier);
				JsonArray current = character["equipped"] as JsonArray ?? new JsonArray();
				for (int i = 0; i < equipped.Count && i < current.Count; i++)
				{
					string type = tables.ItemType(Json.Int(current[i], 0));
					if (type != null && type != "ITEM_HIDDEN")
					{
						equipped[i] = current[i].DeepClone();
					}
				}
				character["equipped"] = equipped;
				character["unlockedtier"] = tier;
				characters[request.CharacterId.ToString()] = character;
				Hold(account, equipped);
			}
			StoreSelections(request, account);
			return AnswerAccount(request, account);
		}

		// The tutorial flags are kept as the account's playerflags.
		(int, JsonNode) UpdateTutorialStatus(Request request, Account account)
		{
			JsonNode tutorials = request.Field("tutorials");
			if (tutorials != null)
			{
				account.User["playerflags"] = tutorials.DeepClone();
			}
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// "start" charges the level's staminaCost. "complete" replays the loot rolls sent (table
		/// id, combo count) from the account's seed, as the client rolled them, and grants the loot
		/// (XP to the fighter who played); keeps the sent score stats under levels (keyed by level
		/// key, the form AccountManager.UnpackLevelScores reads) with the ghost unless a better
		/// score is stored; counts the completion for the day (LastCompleted, DailyCount); and for
		/// a relay level adds the leg to today's relaymode.
		/// </summary>
		(int, JsonNode) UpdateMissionStatus(Request request, Account account)
		{
			JsonObject mission = request.Field("mission") as JsonObject;
			string status = Json.Str(Json.Get(mission, "MissionStatus"));
			string levelKey = Json.Str(Json.Get(mission, "LevelKey")) ?? string.Empty;
			StoreSelections(request, account);
			JsonObject levelRow;
			tables.Levels.TryGetValue(levelKey, out levelRow);
			if (status == "start")
			{
				double stamina = Touch(account);
				int cost = Json.Int(Json.Get(levelRow, "staminaCost"), 0);
				if (stamina < cost)
				{
					return Error(400, "not enough stamina");
				}
				account.User["stamina"] = stamina - cost;
			}
			JsonObject levels = request.Field("levels") as JsonObject;
			if (status == "complete" && levels != null)
			{
				int fighter = account.GetInt("selectedchar");
				List<(int, int)> loot = WithRng(account, rng =>
				{
					List<(int, int)> rolled = new List<(int, int)>();
					foreach ((int table, int combo) in Pairs(request.Field("rolls")))
					{
						tables.Loot.Roll(table, combo, 0, rng, rolled);
					}
					return rolled;
				});
				foreach ((int id, int count) in loot)
				{
					Grant(account, id, count, fighter, null);
				}
				foreach (var level in levels)
				{
					Complete(account, level.Key, level.Value as JsonObject);
				}
				if (Json.Str(Json.Get(levelRow, "type")) == "RELAY")
				{
					JsonArray legs = new JsonArray(((account.User["relaymode"] as JsonArray) ?? new JsonArray()).Where(x => !NewInterval(DateTime.UtcNow, Time(Json.Get(x as JsonObject, "LastPlayedTime")), 24 * 60 * 60)).Select(x => x.DeepClone()).ToArray());
					legs.Add(new JsonObject
					{
						["CharacterType"] = fighter,
						["LevelKey"] = levelKey,
						["Score"] = Json.Int(Json.Get(Json.Get(levels[levelKey] as JsonObject, "scoreStats") as JsonObject, "Score"), 0),
						["LastPlayedTime"] = Json.TimeText(DateTime.UtcNow),
						["RelayModeID"] = tables.Relays.FindIndex(x => x.Contains(levelKey)),
					});
					account.User["relaymode"] = legs;
				}
			}
			return AnswerAccount(request, account);
		}

		// A completion: the score stats kept when not below the stored score; counted for the day.
		void Complete(Account account, string levelKey, JsonObject sent)
		{
			JsonObject stats = Json.Get(sent, "scoreStats") as JsonObject;
			if (stats == null)
			{
				return;
			}
			JsonObject levels = account.GetObject("levels");
			JsonObject stored = levels[levelKey] as JsonObject;
			DateTime last = Time(Json.Get(stored, "LastCompleted"));
			int today = last != DateTime.MinValue && !NewInterval(DateTime.UtcNow, last, 24 * 60 * 60) ? Json.Int(Json.Get(stored, "DailyCount"), 0) : 0;
			if (Json.Int(Json.Get(stats, "Score"), -1) >= account.LevelScore(levelKey))
			{
				stored = stats.DeepClone().AsObject();
				stored["LevelKey"] = levelKey;
				levels[levelKey] = stored;
				string ghost = Json.Str(Json.Get(sent, "ghostData"));
				if (!string.IsNullOrEmpty(ghost))
				{
					account.Ghosts[levelKey] = ghost;
				}
			}
			foreach (string key in stored.Select(x => x.Key).Where(x => x.Equals("LastCompleted", StringComparison.OrdinalIgnoreCase) || x.Equals("DailyCount", StringComparison.OrdinalIgnoreCase)).ToList())
			{
				stored.Remove(key);
			}
			stored["LastCompleted"] = Json.TimeText(DateTime.UtcNow);
			stored["DailyCount"] = today + 1;
		}

		// A daily quest (by its id; its dailyquestmask bit) or an achievement (by its key): its rewards, once.
		(int, JsonNode) ClaimQuest(Request request, Account account, string quest)
		{
			string rewards;
			if (!tables.QuestRewards.TryGetValue(quest, out rewards))
			{
				return Error(404, "no such quest");
			}
			JsonArray achievements = account.User["achievements"] as JsonArray ?? new JsonArray();
			ulong mask = (ulong)Json.Number(account.User["dailyquestmask"], 0);
			int questId;
			bool daily = int.TryParse(quest, out questId);
			if (daily ? (mask & (1UL << questId)) != 0 : achievements.Any(x => Json.Str(x) == quest))
			{
				return Error(400, "already claimed");
			}
			if (daily)
			{
				account.User["dailyquestmask"] = mask | (1UL << questId);
			}
			else
			{
				achievements.Add(quest);
				account.User["achievements"] = achievements;
			}
			GrantAll(account, tables.Rewards(rewards), account.GetInt("selectedchar"));
			return AnswerAccount(request, account);
		}
		#endregion

		#region Mail
		JsonObject FindMessage(Account account, Request request)
		{
			int id = request.HeaderInt("messageID", -1);
			foreach (var message in account.GetObject("messages"))
			{
				JsonObject json = message.Value as JsonObject;
				if (json != null && Json.Int(Json.Get(json, "messageid"), -2) == id)
				{
					return json;
				}
			}
			return null;
		}

		(int, JsonNode) MarkMailRead(Request request, Account account)
		{
			JsonObject message = FindMessage(account, request);
			if (message == null)
			{
				return Error(404, "no such message");
			}
			message["read"] = Json.Int(Json.Get(message, "read"), 0) + 1;
			return AnswerAccount(request, account);
		}

		// Claiming marks the message and adds its attached [itemId, qty] pairs, once.
		(int, JsonNode) ClaimMail(Request request, Account account)
		{
			JsonObject message = FindMessage(account, request);
			if (message == null)
			{
				return Error(404, "no such message");
			}
			if (Json.Int(Json.Get(message, "claimed"), 0) == 0)
			{
				message["claimed"] = true;
				message["claimeddate"] = Json.TimeText(DateTime.UtcNow);
				message["read"] = Math.Max(1, Json.Int(Json.Get(message, "read"), 0));
				foreach ((int id, int count) in Pairs(Json.Get(message, "items")))
				{
					Grant(account, id, count, account.GetInt("selectedchar"), null);
				}
			}
			return AnswerAccount(request, account);
		}
		#endregion

		#region Spending
		(int, JsonNode) BuyStamina(Request request, Account account)
		{
			if (!Spend(account, "premiummoney", StaminaGems))
			{
				return Error(400, "not enough gems");
			}
			account.User["stamina"] = Touch(account) + StaminaBought;
			return AnswerAccount(request, account);
		}

		(int, JsonNode) BuyGameMoney(Request request, Account account)
		{
			int stacks = request.HeaderInt("GameMoneyBuyStackCount", 0);
			if (stacks < 1 || !Spend(account, "premiummoney", stacks * GameMoneyStackGems))
			{
				return Error(400, "not enough gems");
			}
			account.SetInt("gamemoney", account.GetInt("gamemoney") + stacks * GameMoneyStackQuantity);
			return AnswerAccount(request, account);
		}

		// One more play of the level.
		(int, JsonNode) BuyMissionStock(Request request, Account account)
		{
			string levelKey = Json.Str(Json.Get(request.Field("mission") as JsonObject, "LevelKey"));
			if (string.IsNullOrEmpty(levelKey))
			{
				return Error(400, "no LevelKey");
			}
			if (!Spend(account, "premiummoney", MissionRestockGems))
			{
				return Error(400, "not enough gems");
			}
			JsonObject levels = account.GetObject("levels");
			JsonObject level = levels[levelKey] as JsonObject;
			if (level == null)
			{
				level = new JsonObject { ["LevelKey"] = levelKey };
				levels[levelKey] = level;
			}
			level["InStockCount"] = Json.Int(Json.Get(level, "InStockCount"), 0) + 1;
			level["RestockBuyCount"] = Json.Int(Json.Get(level, "RestockBuyCount"), 0) + 1;
			return AnswerAccount(request, account);
		}

		// Clears today's relay progress.
		(int, JsonNode) BuyRelayReset(Request request, Account account)
		{
			if (!Spend(account, "premiummoney", RelayResetGems))
			{
				return Error(400, "not enough gems");
			}
			account.User["relaymode"] = new JsonArray();
			account.SetInt("relayresetbuycount", account.GetInt("relayresetbuycount") + 1);
			account.User["lastrelayresetbuytime"] = Json.TimeText(DateTime.UtcNow);
			return AnswerAccount(request, account);
		}

		// One of the item at its price in the money asked (InventoryStatsDb gamePrice or
		// premiumPrice); refused when it has none or the account can't pay it.
		(int, JsonNode) PurchaseItem(Request request, Account account)
		{
			int itemId = Json.Int(request.Field("itemId"), -1);
			bool useGameMoney = Json.Int(request.Field("useGameMoney"), 0) != 0;
			int price = tables.Stat(itemId, useGameMoney ? "gamePrice" : "premiumPrice");
			if (price <= 0 || !Spend(account, useGameMoney ? "gamemoney" : "premiummoney", price))
			{
				return Error(400, "not for sale or not enough money");
			}
			Grant(account, itemId, 1, account.GetInt("selectedchar"), null);
			return AnswerAccount(request, account);
		}

		// The items held, for their sellPrice each.
		(int, JsonNode) SellItem(Request request, Account account)
		{
			int itemId = Json.Int(request.Field("itemId"), -1);
			int count = Json.Int(request.Field("count"), 0);
			if (count < 1 || Json.Int(account.GetObject("inventory")[itemId.ToString()], 0) < count)
			{
				return Error(400, "not enough items");
			}
			AddItems(account, itemId, -count);
			account.SetInt("gamemoney", account.GetInt("gamemoney") + count * tables.Stat(itemId, "sellPrice"));
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// A vendor's stock: slots of items that have a price (InventoryStatsDb), one to three of
		/// each at the item's price times the count, in coins when the item has a coin price.
		/// </summary>
		JsonArray VendorStock(Rng rng)
		{
			List<int> priced = tables.Items.Keys.Where(x => tables.Stat(x, "gamePrice") > 0 || tables.Stat(x, "premiumPrice") > 0).ToList();
			JsonArray stock = new JsonArray();
			for (int i = 0; i < VendorSlots && priced.Count > 0; i++)
			{
				int itemId = priced[rng.Range(0, priced.Count)];
				priced.Remove(itemId);
				int count = rng.Range(1, 4);
				bool useGameMoney = tables.Stat(itemId, "gamePrice") > 0;
				stock.Add(new JsonObject
				{
					["itemId"] = itemId,
					["count"] = count,
					["price"] = count * tables.Stat(itemId, useGameMoney ? "gamePrice" : "premiumPrice"),
					["useGameMoney"] = useGameMoney,
					["purchased"] = false,
				});
			}
			return stock;
		}

		JsonObject Vendor(Account account, string vendorId)
		{
			return account.GetObject("vendors")[vendorId ?? string.Empty] as JsonObject;
		}

		// {"vendors": {"<vendorID>": its state}}, which VendorManager reads for that vendor.
		(int, JsonNode) GetVendorInventory(Request request, Account account)
		{
			JsonObject vendor = Vendor(account, request.Header("vendorID"));
			if (vendor == null)
			{
				return Error(404, "no such vendor");
			}
			return Ok(new JsonObject { ["vendors"] = new JsonObject { [request.Header("vendorID")] = vendor.DeepClone() } });
		}

		// New stock for the vendor.
		(int, JsonNode) RefreshVendor(Request request, Account account)
		{
			JsonObject vendor = Vendor(account, Json.Str(request.Field("vendorID")));
			if (vendor == null)
			{
				return Error(404, "no such vendor");
			}
			vendor["inventory"] = WithRng(account, VendorStock);
			return AnswerAccount(request, account);
		}

		// The stock slot flagIndex: its count of the item for its price, once.
		(int, JsonNode) PurchaseItemFromVendor(Request request, Account account)
		{
			JsonArray stock = Json.Get(Vendor(account, Json.Str(request.Field("vendorID"))), "inventory") as JsonArray;
			int index = Json.Int(request.Field("flagIndex"), -1);
			JsonObject slot = stock != null && index >= 0 && index < stock.Count ? stock[index] as JsonObject : null;
			if (slot == null || Json.Int(slot["purchased"], 0) != 0 || Json.Int(slot["itemId"], -1) != Json.Int(request.Field("itemId"), -2)
				|| !Spend(account, Json.Int(slot["useGameMoney"], 0) != 0 ? "gamemoney" : "premiummoney", Json.Int(slot["price"], 0)))
			{
				return Error(400, "not in stock or not enough money");
			}
			slot["purchased"] = true;
			Grant(account, Json.Int(slot["itemId"], -1), Json.Int(slot["count"], 1), account.GetInt("selectedchar"), null);
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// The recipe named (RecipeDb name), CraftCount times: its components and coin cost are
		/// spent and its products added; refused when the account holds too few or is short.
		/// </summary>
		(int, JsonNode) CraftRecipe(Request request, Account account)
		{
			string[] recipe = tables.Recipes.FirstOrDefault(x => x[1].Trim() == request.Header("RecipeName"));
			int times = request.HeaderInt("CraftCount", 1);
			int cost;
			if (recipe == null || times < 1 || !int.TryParse(recipe[2], out cost)
				|| Tables.Pairs(recipe[4]).Any(x => Json.Int(account.GetObject("inventory")[x.Item1.ToString()], 0) < x.Item2 * times)
				|| !Spend(account, "gamemoney", cost * times))
			{
				return Error(400, "can't craft");
			}
			foreach ((int id, int amount) in Tables.Pairs(recipe[4]))
			{
				AddItems(account, id, -amount * times);
			}
			GrantAll(account, Tables.Pairs(recipe[3]).Select(x => (x.Item1, x.Item2 * times)), request.HeaderInt("CharacterID", account.GetInt("selectedchar")));
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// ItemCount of the item are spent and its effect applied: the products of its recipe
		/// (InventoryDb recipeId), such as an XP booster's XP, to the fighter named.
		/// </summary>
		(int, JsonNode) ConsumeItem(Request request, Account account)
		{
			int itemId = request.HeaderInt("ItemID", -1), count = request.HeaderInt("ItemCount", 0);
			string[] item;
			string[] recipe = tables.Items.TryGetValue(itemId, out item) && item.Length > 9 ? tables.Recipes.FirstOrDefault(x => x[0] == item[9]) : null;
			if (recipe == null || count < 1 || Json.Int(account.GetObject("inventory")[itemId.ToString()], 0) < count)
			{
				return Error(400, "can't consume");
			}
			AddItems(account, itemId, -count);
			GrantAll(account, Tables.Pairs(recipe[3]).Select(x => (x.Item1, x.Item2 * count)), request.HeaderInt("CharacterID", account.GetInt("selectedchar")));
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// A loot chest (LootChestDb, by name) as LootChestPanelBase offers it: opened free while
		/// in stock (restocked to restockCount each restockDelay; the daily chest once a day), or
		/// bought at its cost; its table (the first-time table on the first open) rolled. Refusals
		/// answer a lootchesterrorcode key.
		/// </summary>
		(int, JsonNode) LootChest(Request request, Account account, bool buy)
		{
			string name = request.Header("LootChestName");
			string[] chest = tables.Chests.FirstOrDefault(x => x[1] == name);
			if (chest == null)
			{
				return ChestError("loot_error_nochest");
			}
			bool daily = chest[11] == "DAILY", gameMoney = chest[9] == "GAME";
			double timeMod = TimeMod(daily ? "DailyRewardTimeDivisor" : "LootChestTimeDivisor");
			DateTime now = DateTime.UtcNow;
			JsonObject status = account.GetObject("lootchests")[name] as JsonObject;
			bool first = status == null;
			if (first || NewInterval(now, Time(status["lastRestockTime"]), timeMod * int.Parse(chest[7]) * 60))
			{
				status = new JsonObject { ["lastOpenedTime"] = status?["lastOpenedTime"]?.DeepClone() ?? Json.TimeText(DateTime.UnixEpoch), ["lastRestockTime"] = Json.TimeText(now), ["inStockCount"] = int.Parse(chest[6]) };
			}
			if (buy)
			{
				if (!Spend(account, gameMoney ? "gamemoney" : "premiummoney", int.Parse(chest[10])))
				{
					return ChestError(gameMoney ? "loot_error_notenoughgold" : "loot_error_notenoughgems");
				}
			}
			else
			{
				DateTime lastDaily = Time(account.User["lastdailychesttime"]);
				int dailyIndex = lastDaily.Month == now.Month ? account.GetInt("dailyrewardindex") : 0;
				bool open = daily ? int.Parse(chest[12]) == dailyIndex && NewInterval(now, lastDaily, timeMod * 24 * 60 * 60)
					: Json.Int(status["inStockCount"], 0) > 0 && now >= Time(status["lastOpenedTime"]).AddMinutes(timeMod * int.Parse(chest[5]));
				if (!open)
				{
					return ChestError("loot_error_nochest");
				}
				status["inStockCount"] = Json.Int(status["inStockCount"], 0) - 1;
				status["lastOpenedTime"] = Json.TimeText(now);
				if (daily)
				{
					account.User["lastdailychesttime"] = Json.TimeText(now);
				}
			}
			account.GetObject("lootchests")[name] = status;
			int table = tables.Loot.IdOf(first && chest[3].Length > 0 ? chest[3] : chest[4]);
			GrantAll(account, WithRng(account, rng => { List<(int, int)> loot = new List<(int, int)>(); tables.Loot.Roll(table, 0, 0, rng, loot); return loot; }), request.HeaderInt("CharacterID", account.GetInt("selectedchar")));
			return AnswerAccount(request, account);
		}

		/// <summary>
		/// The sign-in reward of ClaimMonth and ClaimDay (Daily_Sign_In_Rewards_DB), which must be
		/// the day the calendar offers (this month's sign-ins so far + 1), once a day.
		/// </summary>
		(int, JsonNode) ClaimDailySignInReward(Request request, Account account)
		{
			DateTime now = DateTime.UtcNow, last = Time(account.User["lastdailychesttime"]);
			int month = request.HeaderInt("ClaimMonth", -1), day = request.HeaderInt("ClaimDay", -1);
			int index = last.Month == now.Month ? account.GetInt("dailyrewardindex") : 0;
			string[] reward = tables.SignInRewards.FirstOrDefault(x => x[2] == month.ToString() && x[3] == day.ToString());
			if (!NewInterval(now, last, TimeMod("DailyRewardTimeDivisor") * 24 * 60 * 60))
			{
				return ChestError("loot_error_alreadyclaimed");
			}
			if (reward == null || month != now.Month || day != index + 1)
			{
				return ChestError("loot_error_wrongday");
			}
			GrantAll(account, new[] { (int.Parse(reward[0]), int.Parse(reward[1])) }, request.HeaderInt("CharacterID", account.GetInt("selectedchar")));
			account.SetInt("dailyrewardindex", index + 1);
			account.User["lastdailychesttime"] = Json.TimeText(now);
			return AnswerAccount(request, account);
		}

		// The stand-in's one promo code (StandInData.json), once per account; any other is refused.
		(int, JsonNode) PromoCode(Request request, Account account)
		{
			string code = request.Header("code");
			if (code != Json.Str(standIn["promoCode"]["code"]) || !account.PromoCodes.Add(code))
			{
				return Error(400, "bad promo code");
			}
			GrantAll(account, Pairs(standIn["promoCode"]["items"]), account.GetInt("selectedchar"));
			return AnswerAccount(request, account);
		}
		#endregion

		#region Friends and leaderboards
		/// <summary>Position among the accounts with a score above 0 (ties by id); 0 when unranked.</summary>
		int RankOf(Account account, Func<Account, int> score)
		{
			int own = score(account);
			if (own <= 0)
			{
				return 0;
			}
			return 1 + accounts.Values.Count(x => score(x) > own || (score(x) == own && x.Id < account.Id));
		}

		JsonObject Row(Account account, int rank, Account viewer, string scoreKey, int score, bool relay)
		{
			JsonObject character = account.SelectedCharacter();
			JsonArray relayData = account.User["relaymode"] as JsonArray ?? new JsonArray();
			JsonObject row = new JsonObject
			{
				["rank"] = rank,
				["accountName"] = Json.Str(account.User["UserAccountName"]),
				[scoreKey] = score,
				["selectedChar"] = account.GetInt("selectedchar"),
				["selectedCharTier"] = Json.Int(character["selectedtier"], 0),
				["selectedCharXP"] = Json.Int(character["xp"], 0),
				["levels"] = account.GetObject("levels").DeepClone(),
				["isFriend"] = viewer.Friends.Contains(account.Id),
				["relayData"] = relayData.DeepClone(),
			};
			if (relay)
			{
				// The relay legs in the levels form, so the client's sum of level scores is the relay score.
				JsonObject levels = new JsonObject();
				foreach (JsonObject leg in relayData.OfType<JsonObject>())
				{
					string key = Json.Str(Json.Get(leg, "LevelKey"));
					if (key != null)
					{
						levels[key] = new JsonObject { ["LevelKey"] = key, ["Score"] = Json.Int(Json.Get(leg, "Score"), 0) };
					}
				}
				row["levels"] = levels;
			}
			return row;
		}

		/// <summary>
		/// The stored accounts with a score, sorted; Friends=True keeps the caller and its friends,
		/// SearchEncoded keeps names holding the text; UserCentered puts the caller mid-list.
		/// </summary>
		(int, JsonNode) Leaderboard(Request request, Account viewer, Func<Account, int> score, string scoreKey, bool relay)
		{
			List<Account> ranked = accounts.Values.Where(x => score(x) > 0).OrderByDescending(score).ThenBy(x => x.Id).ToList();
			var rows = ranked.Select((x, i) => (Account: x, Rank: i + 1));
			if (request.Header("Friends") == "True")
			{
				rows = rows.Where(x => x.Account == viewer || viewer.Friends.Contains(x.Account.Id));
			}
			string search = request.Header("SearchEncoded") == null ? null : Json.FromBase64(request.Header("SearchEncoded"));
			if (!string.IsNullOrEmpty(search))
			{
				rows = rows.Where(x => x.Account.Name.Contains(search, StringComparison.OrdinalIgnoreCase));
			}
			var list = rows.ToList();
			int count = Math.Max(0, request.HeaderInt("LeaderboardNum", 50));
			int start = 0;
			int userAt = list.FindIndex(x => x.Account == viewer);
			if (request.Header("UserCentered") == "True" && userAt >= 0)
			{
				start = Math.Max(0, Math.Min(userAt - count / 2, list.Count - count));
			}
			JsonObject reply = new JsonObject
			{
				["TotalCount"] = ranked.Count,
				["UserRank"] = ranked.IndexOf(viewer) + 1,
			};
			int shown = 0;
			foreach (var row in list.Skip(start).Take(count))
			{
				reply[row.Account.Id.ToString()] = Row(row.Account, row.Rank, viewer, scoreKey, score(row.Account), relay);
				shown++;
			}
			reply["Count"] = shown;
			return Ok(reply);
		}

		(int, JsonNode) GetRanks(Request request, Account account)
		{
			JsonObject levelRanks = new JsonObject();
			foreach (string key in (request.Header("LevelKeys") ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				levelRanks[key] = RankOf(account, x => x.LevelScore(key));
			}
			return Ok(new JsonObject
			{
				["LevelKeys"] = levelRanks,
				["Campaign"] = RankOf(account, x => x.RankingScore()),
				["Relay"] = RankOf(account, x => x.RelayScore()),
			});
		}

		(int, JsonNode) FindFriendByName(Request request, Account account)
		{
			string pattern = Json.FromBase64(Json.Str(Json.Get(request.Field("usr") as JsonObject, "FriendName")));
			if (string.IsNullOrEmpty(pattern))
			{
				return Error(400, "no FriendName");
			}
			JsonObject reply = new JsonObject();
			int found = 0;
			foreach (Account other in accounts.Values.Where(x => x.Name.Contains(pattern, StringComparison.OrdinalIgnoreCase)))
			{
				reply[other.Id.ToString()] = Row(other, RankOf(other, x => x.RankingScore()), account, "rankingScore", other.RankingScore(), false);
				found++;
			}
			reply["Count"] = found;
			return Ok(reply);
		}

		(int, JsonNode) ChangeFriend(Request request, Account account, bool add)
		{
			long id = (long)Json.Number(Json.Get(request.Field("usr") as JsonObject, "UserAccountID"), -1);
			Account other;
			if (!accounts.TryGetValue(id, out other) || other == account)
			{
				return Error(404, "no such user");
			}
			if (add)
			{
				account.Friends.Add(id);
			}
			else
			{
				account.Friends.Remove(id);
			}
			return Ok(new JsonObject
			{
				["Count"] = 1,
				[id.ToString()] = Row(other, RankOf(other, x => x.RankingScore()), account, "rankingScore", other.RankingScore(), false),
			});
		}

		// The "Friends" header lists ids ("12,34"); without it, all of the caller's friends.
		(int, JsonNode) GetFriendInfo(Request request, Account account)
		{
			IEnumerable<long> ids = account.Friends;
			string listed = request.Header("Friends");
			if (listed != null)
			{
				ids = listed.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => { long id; return long.TryParse(x, out id) ? id : -1; });
			}
			JsonObject reply = new JsonObject();
			int found = 0;
			foreach (long id in ids.Distinct())
			{
				Account friend;
				if (accounts.TryGetValue(id, out friend))
				{
					reply[id.ToString()] = new JsonObject
					{
						["accountName"] = Json.Str(friend.User["UserAccountName"]),
						["facebookID"] = friend.FacebookId ?? string.Empty,
						["levels"] = friend.GetObject("levels").DeepClone(),
					};
					found++;
				}
			}
			reply["Count"] = found;
			return Ok(reply);
		}

		/// <summary>
		/// A stored ghost of the opponent's best run on the level, with its score stats, fighters and
		/// leaderboard row; 404 when there is none, which the client shows as "no replay data".
		/// </summary>
		(int, JsonNode) Replay(Account opponent, string levelKey, Account viewer)
		{
			string ghost;
			JsonObject stats = opponent.GetObject("levels")[levelKey ?? string.Empty] as JsonObject;
			if (levelKey == null || stats == null || !opponent.Ghosts.TryGetValue(levelKey, out ghost))
			{
				return Error(404, "no replay data");
			}
			JsonObject reply = stats.DeepClone().AsObject();
			reply["ghostData"] = ghost;
			reply["characters"] = opponent.GetObject("characters").DeepClone();
			int score = opponent.LevelScore(levelKey);
			reply["userData"] = new JsonObject
			{
				[opponent.Id.ToString()] = Row(opponent, RankOf(opponent, x => x.LevelScore(levelKey)), viewer, "levelScore", score, false),
			};
			return Ok(reply);
		}

		(int, JsonNode) GetReplayData(Request request, Account account)
		{
			long id;
			Account opponent;
			if (!long.TryParse(request.Header("OpponentUserAccountID"), out id) || !accounts.TryGetValue(id, out opponent))
			{
				return Error(404, "no replay data");
			}
			return Replay(opponent, request.Header("LevelKey"), account);
		}

		(int, JsonNode) GetRandomReplayData(Request request, Account account)
		{
			string levelKey = request.Header("LevelKey") ?? string.Empty;
			List<Account> others = accounts.Values.Where(x => x != account && x.Ghosts.ContainsKey(levelKey)).ToList();
			if (others.Count == 0)
			{
				return Error(404, "no replay data");
			}
			return Replay(others[Random.Shared.Next(others.Count)], levelKey, account);
		}
		#endregion

		#region Social logins
		// The accounts this Facebook id is attached to, with their devices (Base64).
		(int, JsonNode) GetPlayerByFacebook(Request request, Account account)
		{
			string facebookId = request.Header("facebookID");
			JsonArray found = new JsonArray();
			foreach (Account other in accounts.Values.Where(x => facebookId != null && x.FacebookId == facebookId))
			{
				JsonArray deviceList = new JsonArray();
				foreach (var device in devices.Where(x => x.Value == other.Id))
				{
					deviceList.Add(Json.ToBase64(device.Key));
				}
				found.Add(new JsonObject
				{
					["UserAccountID"] = other.Id,
					["UserAccountName"] = Json.Str(other.User["UserAccountName"]),
					["Devices"] = deviceList,
				});
			}
			return Ok(found);
		}

		(int, JsonNode) AttachFacebook(Request request, Account account)
		{
			string facebookId = request.Header("facebookID");
			if (string.IsNullOrEmpty(facebookId))
			{
				return Ok(new JsonObject { ["facebookStatus"] = "failed", ["reason"] = "no facebookID" });
			}
			account.FacebookId = facebookId;
			return Ok(new JsonObject { ["FriendsFound"] = 0 });
		}

		(int, JsonNode) CreateFacebookPlayer(Request request, Account account)
		{
			string facebookId = request.Header("facebookID");
			if (string.IsNullOrEmpty(facebookId))
			{
				return Error(400, "no facebookID");
			}
			account.FacebookId = facebookId;
			return Ok(LoginJson(account));
		}

		// This device now uses the named account, when it has the same login.
		(int, JsonNode) Connect(Request request, long accountId, Func<Account, bool> sameLogin)
		{
			Account target;
			if (request.Header("DeviceID") == null || !accounts.TryGetValue(accountId, out target) || !sameLogin(target))
			{
				return Error(404, "no such account for this login");
			}
			devices[request.Header("DeviceID")] = target.Id;
			return Ok(LoginJson(target));
		}

		long UserInfoAccountId(Request request)
		{
			return (long)Json.Number(Json.Get(request.Field("userInfo") as JsonObject, "UserAccountID"), -1);
		}

		(int, JsonNode) AttachDeviceByFacebook(Request request, Account account)
		{
			string facebookId = request.Header("facebookID");
			return Connect(request, UserInfoAccountId(request), x => facebookId != null && x.FacebookId == facebookId);
		}

		(int, JsonNode) AttachDeviceByGoogle(Request request, Account account)
		{
			string googleId = request.Header("GoogleID");
			if (string.IsNullOrEmpty(googleId))
			{
				return Error(400, "no GoogleID");
			}
			account.GoogleId = googleId;
			return Ok(LoginJson(account));
		}

		(int, JsonNode) ConnectDeviceByGoogle(Request request, Account account)
		{
			string googleId = request.Header("GoogleID");
			long id;
			long.TryParse(request.Header("ConnectionAccountID"), out id);
			return Connect(request, id, x => googleId != null && x.GoogleId == googleId);
		}

		// The first attach of a login name keeps it (and its password hash) on this account; later
		// ones move the device to the account holding that name, when the hash matches.
		(int, JsonNode) AttachDeviceByZenleFenLogin(Request request, Account account)
		{
			JsonObject userInfo = request.Field("userInfo") as JsonObject;
			string login = Json.Str(Json.Get(userInfo, "zenlefenID"));
			string hash = Json.Str(Json.Get(userInfo, "passwordHash"));
			if (string.IsNullOrEmpty(login))
			{
				return Error(400, "no zenlefenID");
			}
			Account holder = accounts.Values.FirstOrDefault(x => x.ZenlefenId == login);
			if (holder == null)
			{
				account.ZenlefenId = login;
				account.ZenlefenPasswordHash = hash;
				return Ok(LoginJson(account));
			}
			return Connect(request, holder.Id, x => x.ZenlefenPasswordHash == hash);
		}

		(int, JsonNode) ConnectDeviceByZenlefenLogin(Request request, Account account)
		{
			long id;
			long.TryParse(request.Header("NewAccountID"), out id);
			return Connect(request, id, x => x.ZenlefenId != null && x.ZenlefenId == account.ZenlefenId);
		}
		#endregion
	}
}
