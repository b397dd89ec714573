// Plain stand-in for the game's server: the accounts it has made, and an answer to each command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	/// <summary>
	/// Keeps the accounts it makes (in memory) and answers each command ClientRequests sends, from
	/// the stored account and the request. What the game's own server decided by its rules (loot
	/// rolls, crafting, rewards, promo codes, what an item does) is not rebuilt: those commands
	/// answer the account as it stands. Real-money purchases always answer unpaid. An unknown
	/// command answers 404.
	/// </summary>
	public sealed class CommandHandler
	{
		// Flat prices. The gem prices are the client's own defaults for its design constants.
		const int StaminaGems = 30;              // StaminaBuyCost
		const int StaminaBought = 100;           // StaminaMax
		const int GameMoneyStackGems = 30;       // GameMoneyBuyCost
		const int GameMoneyStackQuantity = 2000; // GameMoneyBuyQuantity
		const int MissionRestockGems = 50;       // LevelDetails.GetRestockCost
		const int RelayResetGems = 200;          // RelayRestockGemsCost
		const int RenameGems = 250;              // UpdateUserNameGemsCost (free for a temporary user)
		const int ReviveGems = 10;
		const int ItemGameMoney = 100;
		const int ItemGems = 10;
		const int ItemSellGameMoney = 10;

		readonly Dictionary<long, Account> accounts = new Dictionary<long, Account>();
		readonly Dictionary<string, long> devices = new Dictionary<string, long>();
		readonly Dictionary<string, Func<Request, Account, (int, JsonNode)>> commands;
		readonly JsonObject dataVersions;
		readonly string resources;
		readonly int startingCharacterId;
		long nextAccountId = 1;

		/// <param name="resources">The folder of the data files GetStaticDataFiles serves.</param>
		public CommandHandler(JsonObject dataVersions, int startingCharacterId, string resources)
		{
			this.dataVersions = dataVersions;
			this.resources = resources;
			this.startingCharacterId = startingCharacterId;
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
				["PayToRevive"] = (r, a) => Spend(a, "premiummoney", ReviveGems) ? AnswerAccount(r, a) : Error(400, "not enough gems"),
				["BuyStamina"] = BuyStamina,
				["BuyGameMoney"] = BuyGameMoney,
				["BuyMissionStock"] = BuyMissionStock,
				["BuyRelayReset"] = BuyRelayReset,
				["PurchaseItem"] = PurchaseItem,
				["PurchaseItemFromVendor"] = PurchaseItem,
				["SellItem"] = SellItem,
				["RefreshVendor"] = AnswerAccount,
				["GetVendorInventory"] = AnswerAccount,
				["ConfirmIAP"] = (r, a) => Error(402, "not paid"),
				["ReceiptVerify"] = (r, a) => Error(402, "not paid"),
				["ClientTapjoy"] = (r, a) => Ok(new JsonObject { ["currency"] = 0 }),
				["UpdateApnToken"] = AnswerEmpty,
				["UpdateGcmToken"] = AnswerEmpty,
				["ReportBug"] = AnswerEmpty,
				["SendAnalytics"] = AnswerEmpty,
				["ClaimMail"] = ClaimMail,
				["MarkMailRead"] = MarkMailRead,
				["ClaimAchievement"] = ClaimAchievement,
				["ClaimDailyQuest"] = AnswerAccount,
				["CraftRecipe"] = AnswerAccount,
				["ConsumeItem"] = AnswerAccount,
				["OpenLootChest"] = AnswerNothingReceived,
				["BuyLootChest"] = AnswerNothingReceived,
				["ClaimDailySignInReward"] = AnswerNothingReceived,
				["PromoCode"] = AnswerNothingReceived,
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
			account = new Account(nextAccountId++, startingCharacterId);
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

		// The account, with an empty list of items received.
		(int, JsonNode) AnswerNothingReceived(Request request, Account account)
		{
			JsonObject json = AccountJson(account);
			json["lastlootchestresults"] = new JsonObject();
			return Ok(json);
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
		#endregion

		#region Account
		(int, JsonNode) ServerUpdate(Request request, Account account)
		{
			account.User["lastlogindate"] = Json.TimeText(DateTime.UtcNow);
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
			account.User = Account.NewUser(account.Id, Json.Str(account.User["UserAccountName"]), startingCharacterId);
			account.Ghosts.Clear();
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
			JsonObject character = Account.Character(request.CharacterId, Json.Int(Json.Get(sent, "UnlockedTier"), -1));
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

		(int, JsonNode) CharacterTierUnlocked(Request request, Account account)
		{
			int tier = Json.Int(request.Field("tier"), -1);
			if (request.CharacterId < 0 || tier < 0)
			{
				return Error(400, "no character or tier");
			}
			JsonObject characters = account.GetObject("characters");
			JsonObject character = characters[request.CharacterId.ToString()] as JsonObject;
			if (character == null)
			{
				character = Account.Character(request.CharacterId, tier);
				characters[request.CharacterId.ToString()] = character;
			}
			character["unlockedtier"] = tier;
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
		/// On "complete" the sent score stats are kept under levels (keyed by level key, the form
		/// AccountManager.UnpackLevelScores reads), with the ghost, unless a better score is stored.
		/// </summary>
		(int, JsonNode) UpdateMissionStatus(Request request, Account account)
		{
			JsonObject mission = request.Field("mission") as JsonObject;
			string status = Json.Str(Json.Get(mission, "MissionStatus"));
			StoreSelections(request, account);
			JsonObject levels = request.Field("levels") as JsonObject;
			if (status == "complete" && levels != null)
			{
				foreach (var level in levels)
				{
					JsonObject stats = Json.Get(level.Value as JsonObject, "scoreStats") as JsonObject;
					if (stats == null || Json.Int(Json.Get(stats, "Score"), -1) < account.LevelScore(level.Key))
					{
						continue;
					}
					JsonObject stored = stats.DeepClone().AsObject();
					stored["LevelKey"] = level.Key;
					account.GetObject("levels")[level.Key] = stored;
					string ghost = Json.Str(Json.Get(level.Value as JsonObject, "ghostData"));
					if (!string.IsNullOrEmpty(ghost))
					{
						account.Ghosts[level.Key] = ghost;
					}
				}
			}
			return AnswerAccount(request, account);
		}

		(int, JsonNode) ClaimAchievement(Request request, Account account)
		{
			string key = request.Header("achievementKey");
			JsonArray achievements = account.User["achievements"] as JsonArray;
			if (achievements == null)
			{
				achievements = new JsonArray();
				account.User["achievements"] = achievements;
			}
			if (!string.IsNullOrEmpty(key) && !achievements.Any(x => Json.Str(x) == key))
			{
				achievements.Add(key);
			}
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
				JsonArray items = Json.Get(message, "items") as JsonArray;
				if (items != null)
				{
					foreach (JsonArray pair in items.OfType<JsonArray>().Where(x => x.Count >= 2))
					{
						AddItems(account, Json.Int(pair[0], 0), Json.Int(pair[1], 0));
					}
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
			account.User["stamina"] = Json.Number(account.User["stamina"], 0) + StaminaBought;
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

		// One of the item, at a flat price in gold or gems.
		(int, JsonNode) PurchaseItem(Request request, Account account)
		{
			int itemId = Json.Int(request.Field("itemId"), -1);
			bool useGameMoney = Json.Int(request.Field("useGameMoney"), 0) != 0;
			if (itemId < 0)
			{
				return Error(400, "no itemId");
			}
			if (!(useGameMoney ? Spend(account, "gamemoney", ItemGameMoney) : Spend(account, "premiummoney", ItemGems)))
			{
				return Error(400, "not enough money");
			}
			AddItems(account, itemId, 1);
			return AnswerAccount(request, account);
		}

		(int, JsonNode) SellItem(Request request, Account account)
		{
			int itemId = Json.Int(request.Field("itemId"), -1);
			int count = Json.Int(request.Field("count"), 0);
			if (count < 1 || Json.Int(account.GetObject("inventory")[itemId.ToString()], 0) < count)
			{
				return Error(400, "not enough items");
			}
			AddItems(account, itemId, -count);
			account.SetInt("gamemoney", account.GetInt("gamemoney") + count * ItemSellGameMoney);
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
