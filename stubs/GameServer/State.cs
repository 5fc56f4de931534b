// Stand-in for the game's servers: the state they keep (accounts, rooms, the store catalogue), in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Account
	{
		public long Id;
		public string Nick;
		public string Email;
		// An AccountKit account's phone number ("44-..."), where it signed in by phone.
		public string Phone;
		public string Password;
		public string Token;
		public string DeviceId;
		public string Gender;
		public string Country = "GB";
		public bool Guest;
		public bool Validated = true;
		// A SmartFox admin (privilege 3): set by a test through State or the console's "admin NICK".
		public bool Admin;
		public bool IsNew = true;
		public long Coins;
		public long Credits;
		public long Experience;
		public long WeekPoints;
		public int GamesPlayed;
		public int GamesWon;
		public long MaxCoins;
		// Daily bonus: when it was last collected, the day of the streak it was, and the coins given.
		public DateTime? LastBonus;
		public int BonusDay;
		public long LastBonusCoins;
		// Bingo cards given (bingo.useGiftCards).
		public int GiftCards;
		// Double or nothing: the prize that can be staked now.
		public long DoubleStake;
		// Reward actions (e.g. social.dailyGift): when each was last granted.
		public readonly Dictionary<string, DateTime> RewardActions = new Dictionary<string, DateTime>();
		// Christmas lottery (Campaigns.LotteryAction): coins paid for a ticket (lobby.deleteCurrency), the number chosen once (-1 none).
		public long LotteryPaid;
		public int LotteryTicket = -1;
		// Store (Store.cs): items owned, gifts held for the user, benefits of the items in use.
		public readonly List<OwnedItem> Inventory = new List<OwnedItem>();
		public readonly List<HeldGift> Gifts = new List<HeldGift>();
		public readonly List<ISFSObject> Benefits = new List<ISFSObject>();
		// User config documents (web API /api/user/config/{id}/{game}?property=...), JSON text by "id/game/property".
		public readonly Dictionary<string, string> Configs = new Dictionary<string, string>();

		public int Level
		{
			get { return State.LevelOf(Experience); }
			set { Experience = State.LevelStart(value); }
		}
	}

	public class Room
	{
		public int Id;
		public string Name;
		public string GroupId;
		public bool IsGame;
		public int MaxUsers;
		public ISFSObject Vars = SFSObject.NewInstance();
		public readonly List<Session> Users = new List<Session>();
	}

	public class LevelRange
	{
		public string Title;
		public int Min;
		public int Max;
		public double DailyBonusMultiplier = 1.0;
	}

	// A store item; Scope 0 global, 1 lobby, 2 game.
	public class StoreItem
	{
		public int Id;
		public string Title;
		public string Description;
		public string[] EquipmentTypes;
		public int? CostCoins;
		public int? CostCredits;
		public int Scope;
		public bool Equipable;
		public long? MaxGames;
		public long? Duration;
		// Benefits as the client reads them: {id, t (type), de (description), int | d | str}.
		public readonly List<ISFSObject> Benefits = new List<ISFSObject>();
	}

	public class State
	{
		// Every reader and writer of the state holds this lock.
		public readonly object Sync = new object();

		public string GameName = "bingo";
		// The theme of the global properties (game.theme): the lobby and login backgrounds and logo.
		public string Theme = "default";
		public int GameId = 1;
		public string Environment = "dev";
		public int MinGameVersion = 0;
		// A master bundle listed as the global properties' bundle_config.initial (server console `bundle NAME`); null = none.
		public string InitialBundle = "common_audio";
		// The asset bundles the server holds, by name: their bytes as the engine stand-in reads a bundle (its assets' resource paths).
		public Dictionary<string, string> Bundles = new Dictionary<string, string>
		{
			["common_audio"] = "{\"main\":\"common_audio\",\"assets\":{\"common_audio\":\"AssetBundles/CommonAudio\"}}",
			["voice_chica"] = "{\"main\":\"voice_chica\",\"assets\":{\"voice_chica\":\"AssetBundles/VoiceChica\"}}",
		};
		public int MaxRounds = 3;
		public int MaxPointsRounds = 5;
		public int MinCoinsGame = 100;
		public int[] LevelRanges = { 0, 1, 10, 30 };
		public long InitialCoins = 5000;
		public long InitialCredits = 10;
		public bool Maintenance;
		// The calling code of the country the web API places its callers in (/api/platform/phoneCountryCode): GB's, as the accounts'.
		public string PhoneCountryCode = "44";
		public long[] DailyBonusCoins = { 500, 750, 1000, 1500, 2500 };
		public int DailyBonusCoinsPerFriend = 100;
		public long DailyGiftCoins = 300;
		// A Facebook share (social.share, free coins) once a period.
		public long ShareCoins = 200;
		public TimeSpan DailyPeriod = TimeSpan.FromHours(24);
		// Bingo rounds (Bingo.cs): buy phase, time between balls, pause after the last prize; the room defaults.
		public TimeSpan BingoBuyTime = TimeSpan.FromSeconds(30);
		public TimeSpan BingoBallInterval = TimeSpan.FromSeconds(3);
		public TimeSpan BingoEndTime = TimeSpan.FromSeconds(8);
		public int BingoCardPrice = 10;
		public int BingoMaxCards = 12;
		public int BingoMaxFreeCards = 1;
		// Shares of the pot (percent of the coins paid for cards) for line, two lines and bingo.
		public int[] BingoPrizeShares = { 15, 25, 50 };
		public int BingoLuckyBallPrice = 50;

		public readonly List<Account> Accounts = new List<Account>();
		public readonly List<Room> Rooms = new List<Room>();
		public readonly List<StoreItem> Items = new List<StoreItem>();
		// Currency packs sold through the platform stores, the payment platform of each platform label, the receipts credited
		// (by order id) and the stores' public keys that receipts are signed with (none: no receipt verifies).
		public readonly List<CurrencyPack> Packs = new List<CurrencyPack>
		{
			new CurrencyPack { Id = 1, Sku = "bingo.coins.1", CurrencyType = 0, Amount = 10000 },
			new CurrencyPack { Id = 2, Sku = "bingo.coins.2", CurrencyType = 0, Amount = 55000, Discount = 10 },
			new CurrencyPack { Id = 3, Sku = "bingo.coins.3", CurrencyType = 0, Amount = 120000, Discount = 20 },
			new CurrencyPack { Id = 4, Sku = "bingo.credits.1", CurrencyType = 1, Amount = 50 },
			new CurrencyPack { Id = 5, Sku = "bingo.credits.2", CurrencyType = 1, Amount = 300, Discount = 15 },
			new CurrencyPack { Id = 6, Sku = "PACK-ITEMPACK-GENERIC-LABEL", CurrencyType = 0, Amount = 25000, Price = 1.99m, Offer = true },
		};
		public readonly Dictionary<string, string> PaymentPlatforms = new Dictionary<string, string> { { "android", "google" }, { "ios", "apple" } };
		public readonly HashSet<string> CreditedReceipts = new HashSet<string>();
		public readonly Dictionary<string, byte[]> StoreKeys = new Dictionary<string, byte[]>();
		public long NextOwnedId = 1;
		public long NextGiftId = 1;
		// Password recovery mails "sent", by e-mail address.
		public readonly List<string> RecoveryMails = new List<string>();
		// Campaigns (Campaigns.cs); CampaignsV2: the game uses decision-point campaigns (global property) instead of the lobby's list.
		public readonly List<Campaign> Campaigns = new List<Campaign>();
		public bool CampaignsV2;
		// The lobby shows the minigame web view in its box (global property game.conf.lobby_webview_show).
		public bool LobbyWebview;
		// The lobby shows the special offer sticker (global property show_special_offer_sticker), selling the Offer pack.
		public bool SpecialOffer;
		// The store lists BoaCompra among its payment methods (console "boacompra on|off").
		public bool BoaCompra;
		// Fortumo carrier billing is enabled (global property payment.fortumo.enable; console "fortumo on|off").
		public bool Fortumo;
		// The login scene offers Google+ (global property gplus_login_enabled; console "gplus on|off").
		public bool GPlusLogin;
		// Loyalty ranges by level: the client shows the one at index "lr" of the user values.
		public readonly List<LevelRange> LoyaltyRanges = new List<LevelRange>
		{
			new LevelRange { Title = "Bronze", Min = 1, Max = 9, DailyBonusMultiplier = 1.0 },
			new LevelRange { Title = "Silver", Min = 10, Max = 29, DailyBonusMultiplier = 1.5 },
			new LevelRange { Title = "Gold", Min = 30, Max = 999, DailyBonusMultiplier = 2.0 },
		};
		public Room Lobby { get; private set; }

		long nextAccountId = 1000;
		int nextRoomId = 1;

		public State()
		{
			Lobby = AddRoom("Lobby", "lobby", false, 500);
			AddRoom("Chat", "chats", false, 500);
			AddItem("Private game", new[] { "lobby.private.game" }, 200, 2);
			AddItem("Pairs game", new[] { "lobby.pair.game" }, 150, 1);
			AddItem("Fast game", new[] { "lobby.fast.game" }, 100, 1);
			// Power-ups work in games (scope 2).
			AddItem("Coins x2", new[] { "coinsmultiplicator" }, 1000, 5).Benefits.Add(Benefit(1, 5, "lobby.multiplicator.coins", 2.0));
			AddItem("Points x2", new[] { "pointsmultiplicator" }, 1000, 5).Benefits.Add(Benefit(2, 5, "lobby.multiplicator", 2.0));
			Items.Where(i => i.Benefits.Count > 0).ToList().ForEach(i => i.Scope = 2);
		}

		// Experience needed to reach a level: 500 * (level - 1) * level / 2 (level 1 from 0, level 2 from 500, 3 from 1500 ...).
		public static long LevelStart(int level)
		{
			level = Math.Max(1, level);
			return 500L * (level - 1) * level / 2;
		}

		public static int LevelOf(long experience)
		{
			int level = 1;
			while (LevelStart(level + 1) <= experience)
			{
				level++;
			}
			return level;
		}

		public Room AddRoom(string name, string groupId, bool isGame, int maxUsers)
		{
			var room = new Room { Id = nextRoomId++, Name = name, GroupId = groupId, IsGame = isGame, MaxUsers = maxUsers };
			Rooms.Add(room);
			return room;
		}

		public StoreItem AddItem(string title, string[] equipmentTypes, int? costCoins, int? costCredits)
		{
			var item = new StoreItem
			{
				Id = Items.Count + 1, Title = title, Description = title, EquipmentTypes = equipmentTypes,
				CostCoins = costCoins, CostCredits = costCredits, Scope = 1, MaxGames = 1
			};
			Items.Add(item);
			return item;
		}

		// A benefit object: t is the value type (2 int, 5 double), de what it gives (lobby.coins, lobby.credits ...).
		public static ISFSObject Benefit(int id, int type, string description, object value)
		{
			var b = SFSObject.NewInstance();
			b.PutInt("id", id);
			b.PutInt("t", type);
			b.PutUtfString("de", description);
			if (value is double)
			{
				b.PutDouble("d", (double)value);
			}
			else if (value is string)
			{
				b.PutUtfString("str", (string)value);
			}
			else
			{
				b.PutInt("int", Convert.ToInt32(value));
			}
			return b;
		}

		public Account CreateAccount(string nick, string email, string password, string gender, string deviceId, bool guest)
		{
			var account = new Account
			{
				Id = nextAccountId++, Nick = nick, Email = email, Password = password, Gender = gender, DeviceId = deviceId,
				Guest = guest, Coins = InitialCoins, Credits = InitialCredits
			};
			if (string.IsNullOrEmpty(account.Nick))
			{
				account.Nick = "guest" + account.Id;
			}
			Accounts.Add(account);
			NewToken(account);
			return account;
		}

		public string NewToken(Account account)
		{
			account.Token = Guid.NewGuid().ToString("N");
			return account.Token;
		}

		public Account FindByEmail(string email)
		{
			return string.IsNullOrEmpty(email) ? null : Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		public Account FindByToken(string token)
		{
			return string.IsNullOrEmpty(token) ? null : Accounts.FirstOrDefault(a => a.Token == token);
		}

		public Account FindById(long id)
		{
			return Accounts.FirstOrDefault(a => a.Id == id);
		}

		public Account FindGuestByDevice(string deviceId)
		{
			return string.IsNullOrEmpty(deviceId) ? null : Accounts.FirstOrDefault(a => a.Guest && a.DeviceId == deviceId);
		}

		public Room FindRoom(int id)
		{
			return Rooms.FirstOrDefault(r => r.Id == id);
		}
	}
}
