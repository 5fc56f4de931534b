// Stand-in for the game's web API: a minimal HTTP/1.1 server on loopback answering the routes the client calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class WebApi
	{
		readonly State state;
		readonly Func<int> sfsPort;
		TcpListener listener;
		volatile bool stopped;

		public int Port { get; private set; }
		// Every request path served, in order (for tests and the console).
		public readonly List<string> Requests = new List<string>();
		// Called (under the state lock) when a web request changed an account's coins or credits: the server pushes them.
		public Action<Account> AccountChanged;
		// Route groups of other areas (Social.cs): (method, path segments, args) -> (status, text or bytes), null when not theirs.
		public readonly List<Func<string, string[], Dictionary<string, string>, Tuple<int, object>>> Routes = new List<Func<string, string[], Dictionary<string, string>, Tuple<int, object>>>();

		public WebApi(State state, Func<int> sfsPort)
		{
			this.state = state;
			this.sfsPort = sfsPort;
		}

		public void Start(int port)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			new Thread(Accept) { IsBackground = true, Name = "HTTP accept" }.Start();
		}

		public void Stop()
		{
			stopped = true;
			listener.Stop();
		}

		void Accept()
		{
			while (!stopped)
			{
				TcpClient tcp;
				try
				{
					tcp = listener.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}
				new Thread(() => Serve(tcp)) { IsBackground = true, Name = "HTTP client" }.Start();
			}
		}

		// One request a connection: request line and headers, a body when Content-Length says so, then the answer.
		void Serve(TcpClient tcp)
		{
			using (tcp)
			{
				try
				{
					var stream = tcp.GetStream();
					string requestLine = ReadLine(stream);
					if (string.IsNullOrEmpty(requestLine))
					{
						return;
					}
					int length = 0;
					string header, method = requestLine.Split(' ')[0];
					while (!string.IsNullOrEmpty(header = ReadLine(stream)))
					{
						int colon = header.IndexOf(':');
						if (colon > 0 && header.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						{
							int.TryParse(header.Substring(colon + 1).Trim(), out length);
						}
						if (colon > 0 && header.Substring(0, colon).Trim().Equals("X-HTTP-Method-Override", StringComparison.OrdinalIgnoreCase))
						{
							method = header.Substring(colon + 1).Trim().ToUpperInvariant();
						}
					}
					var body = new byte[length];
					for (int read = 0; read < length;)
					{
						int n = stream.Read(body, read, length - read);
						if (n <= 0)
						{
							break;
						}
						read += n;
					}
					string[] parts = requestLine.Split(' ');
					string target = parts.Length > 1 ? parts[1] : "/";
					int status;
					string contentType;
					object answer = Route(method, target, Encoding.UTF8.GetString(body), out status, out contentType);
					byte[] payload = answer as byte[] ?? Encoding.UTF8.GetBytes((string)answer);
					string head = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}; charset=utf-8\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
						status, status == 200 ? "OK" : status == 404 ? "Not Found" : "Error", contentType, payload.Length);
					byte[] headBytes = Encoding.ASCII.GetBytes(head);
					stream.Write(headBytes, 0, headBytes.Length);
					stream.Write(payload, 0, payload.Length);
				}
				catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
				{
				}
			}
		}

		static string ReadLine(Stream stream)
		{
			var bytes = new List<byte>();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r')
				{
					bytes.Add((byte)b);
				}
			}
			return b < 0 && bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
		}

		static Dictionary<string, string> ParseQuery(string query, string body)
		{
			var args = new Dictionary<string, string>();
			foreach (string source in new[] { body, query })
			{
				foreach (string pair in (source ?? string.Empty).Split('&').Where(x => x.Length > 0))
				{
					int eq = pair.IndexOf('=');
					string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
					args[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
				}
			}
			return args;
		}

		object Route(string method, string target, string body, out int status, out string contentType)
		{
			int q = target.IndexOf('?');
			string path = q < 0 ? target : target.Substring(0, q);
			var args = ParseQuery(q < 0 ? null : target.Substring(q + 1), body.Contains('=') ? body : null);
			string[] seg = path.Trim('/').Split('/');
			status = 200;
			contentType = "application/json";
			lock (state.Sync)
			{
				Requests.Add(path);
				if (seg.Length == 5 && seg[0] == "facebook" && seg[1] == "game" && seg[3] == "deviceProperty")
				{
					return GlobalProperties();
				}
				if (seg.Length == 4 && seg[0] == "facebook" && seg[1] == "game" && seg[3] == "sfsConfig.xml")
				{
					contentType = "text/xml";
					return SfsConfig(seg[2], Arg(args, "lastServer"));
				}
				if (seg.Length == 4 && seg[0] == "home" && seg[1] == "game" && seg[3] == "maintenance")
				{
					return new JObject { ["maintenance"] = state.Maintenance }.ToString(Formatting.None);
				}
				if (seg.Length == 5 && seg[0] == "api" && seg[1] == "payment" && seg[4] == "devicePayments")
				{
					return DevicePayments(seg[2]);
				}
				if (seg.Length == 7 && seg[0] == "api" && seg[1] == "payment" && seg[2] == "boacompra")
				{
					return BoaCompraCheckout(seg[5], args);
				}
				if (seg.Length == 4 && seg[0] == "api" && seg[1] == "payment")
				{
					return VerifyReceipt(seg[2], args);
				}
				if (seg.Length >= 3 && seg[0] == "api" && seg[1] == "platform")
				{
					switch (seg[2])
					{
						case "register": return Register(args);
						case "login": return Login(args);
						case "status": return Status(args);
						case "logout": return Logout(args);
						case "recover": return Recover(args);
						case "phoneCountryCode": contentType = "text/plain"; return state.PhoneCountryCode;
					}
				}
				if (seg.Length == 5 && seg[0] == "api" && seg[1] == "user" && seg[2] == "config")
				{
					return UserConfig(method == "POST", seg[3] + "/" + seg[4], args, body, out status);
				}
				// An asset bundle file: unity/assetBundles/{game}/{platform}/[{prefix}/][{version}/]{name}.bundle.
				string bundle;
				if (seg.Length >= 3 && seg[0] == "unity" && seg[1] == "assetBundles" && state.Bundles.TryGetValue(Path.GetFileNameWithoutExtension(seg[seg.Length - 1]), out bundle))
				{
					return Encoding.UTF8.GetBytes(bundle);
				}
				foreach (var group in Routes)
				{
					Tuple<int, object> answer = group(method, seg, args);
					if (answer != null)
					{
						status = answer.Item1;
						contentType = answer.Item2 is byte[] ? "image/png" : "application/json";
						return answer.Item2;
					}
				}
			}
			status = 404;
			contentType = "text/plain";
			return "Not found: " + path;
		}

		// Global properties: a list of {code, value} whose values are JSON texts; "global_properties" holds the flags the game reads.
		string GlobalProperties()
		{
			string host = "http://127.0.0.1:" + Port;
			var global = new JObject
			{
				["static_content_server_url"] = host,
				["seconds_between_campaigns"] = 60,
				["idle_ad_timer"] = 60,
				["game"] = new JObject
				{
					["conf"] = new JObject
					{
						["hostroutes"] = new JObject { ["localhost"] = "127.0.0.1" },
						["lobby_webview_show"] = state.LobbyWebview,
						["uses_campaigns_v2"] = state.CampaignsV2,
					},
					["support"] = new JObject { ["email"] = "support@127.0.0.1" },
					["enable_lag_disconnect"] = true,
					["review_version"] = -1,
					["cache"] = new JObject { ["version"] = 0 },
					["reporter"] = new JObject { ["enable"] = false, ["log_lines"] = 100 },
					["notifications"] = new JObject { ["inappenabled"] = true, ["alwaysenabled"] = true },
					["defaultgamemodeindex"] = 0,
					["theme"] = state.Theme,
					["thememusic"] = "Common/Audio/background-" + state.Theme,
				},
				["ad_service"] = AdService(),
				["tracking"] = new JObject
				{
					["appsflyer"] = new JObject { ["enabled"] = true, ["android"] = new JObject { ["app_id"] = "com.talsavik.bingo" } },
					["deltadna"] = new JObject
					{
						["enabled"] = true,
						["key_dev"] = "dev-" + state.GameId,
						["key_pro"] = "pro-" + state.GameId,
						["collect_url"] = host + "/deltadna/collect",
						["engage_url"] = host + "/deltadna/engage",
					},
					["flurry"] = new JObject { ["android"] = new JObject { ["app_id"] = "flurry-" + state.GameId } },
				},
				["payment"] = new JObject { ["fortumo"] = new JObject { ["enable"] = state.Fortumo } },
				["gplus_login_enabled"] = state.GPlusLogin,
				["change_nick_for_all"] = true,
				["show_special_offer_sticker"] = state.SpecialOffer,
			};
			var list = new JArray
			{
				new JObject { ["code"] = "global_properties", ["value"] = global.ToString(Formatting.None) },
				new JObject { ["code"] = "metro_properties", ["value"] = new JObject().ToString(Formatting.None) },
				new JObject { ["code"] = "metro_properties_v2", ["value"] = MetroMenu().ToString(Formatting.None) },
				new JObject { ["code"] = "bundle_properties", ["value"] = new JObject { ["bundle_config"] = BundleConfig(state) }.ToString(Formatting.None) },
			};
			return list.ToString(Formatting.None);
		}

		// The master bundles (AssetBundleManager.MasterBundleConfig): "initial" when one is set, its bundle and the other bundles
		// the server holds (the voice) the scenes' common audio.
		static JObject BundleConfig(State state)
		{
			var config = new JObject();
			string[] names = new[] { state.InitialBundle }.Concat(state.Bundles.Keys.Where(n => n != state.InitialBundle)).ToArray();
			if (state.InitialBundle != null)
				config["initial"] = new JObject
				{
					["config"] = new JObject { ["name"] = state.InitialBundle, ["version"] = 1 },
					["bundles"] = new JArray(names.Select(n => new JObject { ["name"] = n, ["isrequired"] = true })),
					["collection"] = new JObject { ["CommonAudio"] = new JArray(names) },
				};
			return config;
		}

		// The ad networks the game is set up with, each zone's (login, back from a game, idle, rewarded video) in order of
		// preference, and each network's ids; AdMob's idle zone a banner, the web ad (imads) last back from a game; the offer
		// wall (trialpay) only for the coins touchpoint.
		static JObject AdService()
		{
			Func<string, bool, JObject> location = (name, reward) => new JObject { ["location"] = name, ["is_reward"] = reward };
			return new JObject
			{
				["providers"] = new JArray("chartboost", "sponsorpay", "vidcoin", "admob.default", "trialpay", "imads"),
				["zones"] = new JObject
				{
					["login"] = new JObject { ["providers"] = new JArray("chartboost", "admob.default") },
					["back"] = new JObject { ["providers"] = new JArray("chartboost", "admob.default", "imads") },
					["idle"] = new JObject { ["providers"] = new JArray("admob.default", "chartboost") },
					["reward"] = new JObject { ["providers"] = new JArray("vidcoin", "sponsorpay", "chartboost") },
				},
				["chartboost"] = new JObject
				{
					["zones"] = new JObject { ["login"] = location("Startup", false), ["back"] = location("Game Over", false), ["idle"] = location("Home Screen", false), ["reward"] = location("Default", true) },
				},
				["sponsorpay"] = new JObject { ["android"] = new JObject { ["app_id"] = "bingo-android", ["security_token"] = "bingo-token" } },
				["vidcoin"] = new JObject { ["android"] = new JObject { ["gameID"] = "bingo-android", ["def_placement"] = "reward" } },
				["admob"] = new JObject
				{
					["banks"] = new JObject { ["default"] = new JObject { ["zones"] = new JObject
					{
						["default"] = new JObject { ["unit_ad"] = "bingo/interstitial", ["is_interstitial"] = true },
						["idle"] = new JObject { ["unit_ad"] = "bingo/banner", ["is_interstitial"] = false },
					} } },
				},
				["trialpay"] = new JObject { ["zones"] = new JObject { ["coins"] = new JObject { ["touchpoint"] = "freeCoinsButton", ["vic"] = "bingo-coins" } } },
			};
		}

		// The options menu of the lobby and the game: one tile a campaign command.
		static JObject MetroMenu()
		{
			Func<string, string, JObject> tile = (name, command) => new JObject { ["name"] = name, ["command"] = command, ["platform"] = "all", ["scene"] = "all" };
			return new JObject
			{
				["version"] = 1,
				["height"] = 2,
				["elements"] = new JArray(tile("PopupMenuOptions.FreeCoins", "open.freecoins"), tile("PopupMenuOptions.Store", "open.store"),
					tile("PopupMenuOptions.Profile", "open.profile"), tile("PopupMenuOptions.Ranking", "open.ranking")),
			};
		}

		// Where the SmartFox server is: this machine, the port of the lobby's host that lastServer ("ip:port") names, else the
		// stand-in's first port; the game's zone.
		string SfsConfig(string game, string lastServer)
		{
			if (state.Maintenance)
			{
				return "<maintenance/>";
			}
			int port = sfsPort();
			ISFSArray hosts = state.Lobby.Vars.GetSFSArray("s");
			for (int i = 0; hosts != null && i < hosts.Size(); i++)
			{
				if (lastServer == hosts.GetSFSArray(i).GetUtfString(1) + ":" + hosts.GetSFSArray(i).GetInt(2))
				{
					port = hosts.GetSFSArray(i).GetInt(2);
				}
			}
			return string.Format("<SmartFoxConfig><ip>127.0.0.1</ip><port>{0}</port><zone>{1}</zone></SmartFoxConfig>", port, game);
		}

		internal static string Arg(Dictionary<string, string> args, string key)
		{
			string value;
			return args.TryGetValue(key, out value) ? value : null;
		}

		static string Error(string code, string message)
		{
			return new JObject { ["error"] = code, ["message"] = message }.ToString(Formatting.None);
		}

		// What TalsavikCredentials.Parse reads; the SmartFox login sends username and password (the token) back.
		internal string Credentials(Account a)
		{
			return new JObject
			{
				["talsavikToken"] = a.Token,
				["authType"] = a.Guest ? "guest" : "talsavik",
				["username"] = a.Nick,
				["password"] = a.Token,
				["environment"] = state.Environment,
				["idUser"] = a.Id,
				["idVideoGame"] = state.GameId,
				["showPubli"] = false,
				["showRewards"] = true,
				["showOfferwalls"] = true,
			}.ToString(Formatting.None);
		}

		// With e-mail and password: a new account (email_exists when taken); without: the device's guest account.
		string Register(Dictionary<string, string> args)
		{
			string email = Arg(args, "email"), password = Arg(args, "password"), device = Arg(args, "idDevice");
			if (string.IsNullOrEmpty(email))
			{
				if (string.IsNullOrEmpty(device))
				{
					return Error("missing_device", "Neither an e-mail nor a device id was given");
				}
				Account guest = state.FindGuestByDevice(device);
				if (guest != null)
				{
					state.NewToken(guest);
					return Credentials(guest);
				}
				return Credentials(state.CreateAccount(Arg(args, "username"), null, null, Arg(args, "gender"), device, true));
			}
			if (string.IsNullOrEmpty(password))
			{
				return Error("missing_password", "A password is needed");
			}
			if (state.FindByEmail(email) != null)
			{
				return Error("email_exists", "There is already an account with e-mail " + email);
			}
			return Credentials(state.CreateAccount(Arg(args, "username"), email, password, Arg(args, "gender"), device, false));
		}

		// The products sold on a platform's store: {paymentPlatform: [sku ...]}.
		string DevicePayments(string platformLabel)
		{
			string platform;
			if (!state.PaymentPlatforms.TryGetValue(platformLabel, out platform))
			{
				return Error("unknown_platform", "No store for platform " + platformLabel);
			}
			return new JObject { [platform] = new JArray(state.Packs.Select(p => p.Sku)) }.ToString(Formatting.None);
		}

		// The BoaCompra checkout of pack idCurrencyPack for the player of talsavikToken: the form that the client posts to url,
		// BoaCompra's payment page, in its web view. BoaCompra is not here: url is this server's, which serves no such page.
		string BoaCompraCheckout(string packId, Dictionary<string, string> args)
		{
			Account account = state.FindByToken(Arg(args, "talsavikToken"));
			CurrencyPack pack = state.Packs.FirstOrDefault(p => p.Id.ToString() == packId);
			if (account == null || pack == null)
			{
				return account == null ? Error("invalid_token", "The token is not valid") : Error("unknown_pack", "No pack " + packId);
			}
			string host = "http://127.0.0.1:" + Port;
			string order = account.Id + "-" + pack.Id + "-" + DateTime.UtcNow.Ticks;
			string amount = ((long)(pack.Price * 100)).ToString();
			string hash = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(state.GameId + order + amount + pack.Iso))).ToLowerInvariant();
			return new JObject
			{
				["store_id"] = state.GameId.ToString(), ["return"] = host + "/api/payment/boacompra/return", ["notify_url"] = host + "/api/payment/boacompra/notify",
				["currency_code"] = pack.Iso, ["order_id"] = order, ["order_description"] = pack.Amount + (pack.CurrencyType == 0 ? " coins" : " credits"),
				["amount"] = amount, ["client_email"] = account.Email ?? string.Empty, ["hash_key"] = hash, ["test_mode"] = "1", ["payment_id"] = string.Empty,
				["language"] = "en_US", ["url"] = host + "/boacompra/payment",
			}.ToString(Formatting.None);
		}

		// A store receipt (data: base64 of {json, signature}) checked against the store's key; the pack bought is credited to
		// idUser once a receipt (by its order id), and consume tells the client to finish the purchase.
		string VerifyReceipt(string platform, Dictionary<string, string> args)
		{
			byte[] key;
			if (!state.StoreKeys.TryGetValue(platform, out key))
			{
				return Error("no_store_key", "No key to verify " + platform + " receipts with");
			}
			JObject payload, purchase;
			byte[] signature;
			try
			{
				payload = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(Arg(args, "data") ?? string.Empty)));
				signature = Convert.FromBase64String((string)payload["signature"] ?? string.Empty);
				purchase = JObject.Parse((string)payload["json"] ?? "{}");
			}
			catch (Exception e) when (e is FormatException || e is JsonException)
			{
				return Error("invalid_receipt", "The receipt is not readable");
			}
			using (var rsa = System.Security.Cryptography.RSA.Create())
			{
				rsa.ImportSubjectPublicKeyInfo(key, out _);
				if (!rsa.VerifyData(Encoding.UTF8.GetBytes((string)payload["json"]), signature,
					System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1))
				{
					return Error("invalid_signature", "The receipt is not signed by the store");
				}
			}
			string orderId = (string)purchase["orderId"];
			long idUser;
			Account account = long.TryParse(Arg(args, "idUser"), out idUser) ? state.FindById(idUser) : null;
			CurrencyPack pack = state.Packs.FirstOrDefault(p => p.Sku == (string)purchase["productId"]);
			if (account == null || pack == null || string.IsNullOrEmpty(orderId) || orderId != Arg(args, "transactionId"))
			{
				return Error("invalid_purchase", "Unknown user, product or transaction");
			}
			bool credit = state.CreditedReceipts.Add(orderId);
			if (credit)
			{
				if (pack.CurrencyType == 0)
				{
					account.Coins += pack.Amount;
				}
				else
				{
					account.Credits += pack.Amount;
				}
				AccountChanged?.Invoke(account);
			}
			return new JObject { ["consume"] = true, ["credited"] = credit, ["amount"] = pack.Amount, ["currencyType"] = pack.CurrencyType }.ToString(Formatting.None);
		}

		string Login(Dictionary<string, string> args)
		{
			Account account = state.FindByEmail(Arg(args, "email"));
			if (account == null)
			{
				return Error("user_not_found", "No account with e-mail " + Arg(args, "email"));
			}
			if (account.Password != Arg(args, "password"))
			{
				return Error("wrong_password", "Wrong password");
			}
			state.NewToken(account);
			return Credentials(account);
		}

		string Status(Dictionary<string, string> args)
		{
			Account account = state.FindByToken(Arg(args, "talsavikToken"));
			return account == null ? Error("invalid_token", "The token is not valid") : Credentials(account);
		}

		string Logout(Dictionary<string, string> args)
		{
			Account account = state.FindByToken(Arg(args, "talsavikToken"));
			if (account != null)
			{
				account.Token = null;
			}
			return new JObject { ["loggedOut"] = account != null }.ToString(Formatting.None);
		}

		// The user's config document of a game (property "prefs": the user settings): GET reads it ({} when none), POST replaces it.
		string UserConfig(bool post, string game, Dictionary<string, string> args, string body, out int status)
		{
			status = 200;
			Account account = state.FindByToken(Arg(args, "talsavikToken"));
			if (account == null)
			{
				status = 401;
				return Error("invalid_token", "The token is not valid");
			}
			string key = game + "/" + (Arg(args, "property") ?? "prefs");
			if (post)
			{
				JObject doc;
				try
				{
					doc = JObject.Parse(body.TrimEnd('\0'));
				}
				catch (JsonReaderException e)
				{
					status = 400;
					return Error("bad_config", e.Message);
				}
				account.Configs[key] = doc.ToString(Formatting.None);
			}
			string stored;
			return account.Configs.TryGetValue(key, out stored) ? stored : "{}";
		}

		string Recover(Dictionary<string, string> args)
		{
			string email = Arg(args, "email");
			if (state.FindByEmail(email) == null)
			{
				return Error("user_not_found", "No account with e-mail " + email);
			}
			state.RecoveryMails.Add(email);
			return new JObject { ["sent"] = true }.ToString(Formatting.None);
		}
	}
}
