// Stand-in for the game's servers: the console program (`dotnet run --project stubs/GameServer [--http PORT] [--sfs PORT] [--sfs2 PORT]`).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int http = 8080, sfs = 9933;
			int? sfs2 = null;
			for (int i = 0; i < args.Length; i += 2)
			{
				int port;
				if (i + 1 >= args.Length || !int.TryParse(args[i + 1], out port) || (args[i] != "--http" && args[i] != "--sfs" && args[i] != "--sfs2"))
				{
					Console.Error.WriteLine("Usage: GameServer [--http PORT] [--sfs PORT] [--sfs2 PORT]");
					return 2;
				}
				if (args[i] == "--http")
				{
					http = port;
				}
				else if (args[i] == "--sfs")
				{
					sfs = port;
				}
				else
				{
					sfs2 = port;
				}
			}
			// --sfs2: the second host's SmartFox port (default: the first's + 1).
			var server = new Server(http, sfs, null, sfs2);
			server.Start();
			Console.WriteLine("GameServer: web API on http://127.0.0.1:{0}/, SmartFox on 127.0.0.1:{1} (host 1) and 127.0.0.1:{2} (host 2)", server.HttpPort, server.SfsPort, server.SecondSfsPort);
			// Typed commands: "campaigns v1|v2|lottery" (below); "gift NICK|ACCOUNTID CARDS" holds a gift of bingo cards for that player (as the admin would).
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				int cards;
				// "campaigns v2" / "campaigns v1": games started after it use decision-point campaigns, or the lobby's list.
				if (parts.Length == 2 && parts[0] == "campaigns" && (parts[1] == "v1" || parts[1] == "v2"))
				{
					lock (server.State.Sync)
					{
						server.State.CampaignsV2 = parts[1] == "v2";
					}
					Console.WriteLine("GameServer: campaigns " + parts[1]);
				}
				// "campaigns lottery": the Christmas lottery campaign is shown at login from the next start of a client.
				if (parts.Length == 2 && parts[0] == "campaigns" && parts[1] == "lottery")
				{
					lock (server.State.Sync)
					{
						server.Campaigns.AddLottery();
					}
					Console.WriteLine("GameServer: campaigns lottery");
				}
				// "campaign POINT COMMAND [CONTENT]": from the next start of a client, decision point POINT (e.g. LOGIN) gives a campaign that runs
				// COMMAND with that JSON content, e.g. campaign LOGIN open.store {"type":"coins"} (it switches to campaigns v2).
				if (parts.Length >= 3 && parts[0] == "campaign")
				{
					try
					{
						var content = parts.Length > 3 ? Newtonsoft.Json.Linq.JObject.Parse(string.Join(" ", parts, 3, parts.Length - 3)) : new Newtonsoft.Json.Linq.JObject();
						lock (server.State.Sync)
						{
							server.State.CampaignsV2 = true;
							Console.WriteLine("GameServer: campaign " + server.Campaigns.AddCommand(parts[1], parts[2], content).Id + " at " + parts[1] + " runs " + parts[2] + " " + content.ToString(Newtonsoft.Json.Formatting.None));
						}
					}
					catch (Newtonsoft.Json.JsonException e)
					{
						Console.WriteLine("GameServer: " + e.Message);
					}
				}
				// "admin NICK|ACCOUNTID": that player logs in from now on as a SmartFox admin (privilege 3).
				if (parts.Length == 2 && parts[0] == "admin")
				{
					lock (server.State.Sync)
					{
						Account a = server.State.Accounts.Find(x => x.Nick == parts[1] || x.Id.ToString() == parts[1]);
						if (a != null)
							a.Admin = true;
						Console.WriteLine(a == null ? "GameServer: no player " + parts[1] : "GameServer: " + a.Nick + " is an admin from the next login");
					}
				}
				// "window NICK TEXT...": an admin's message shown to that player (lobby.window); "move NICK HOSTID": host migration (lobby.changeServer).
				if (parts.Length >= 3 && (parts[0] == "window" || parts[0] == "move"))
				{
					lock (server.State.Sync)
					{
						Session s = server.Sfs.Sessions.Find(x => x.Name == parts[1]);
						short host;
						if (s == null)
							Console.WriteLine("GameServer: " + parts[1] + " is not online");
						else if (parts[0] == "window")
							server.Lobby.Window(s, "message", string.Join(" ", parts, 2, parts.Length - 2));
						else if (!short.TryParse(parts[2], out host) || !server.Lobby.ChangeServer(s, host))
							Console.WriteLine("GameServer: no host " + parts[2]);
					}
				}
				// "theme NAME": the global properties give that theme (game.theme) from the next start of a client.
				if (parts.Length == 2 && parts[0] == "theme")
				{
					lock (server.State.Sync)
					{
						server.State.Theme = parts[1];
					}
					Console.WriteLine("GameServer: theme " + parts[1]);
				}
				// "webview on|off": from the next start of a client, the lobby shows (or not) the minigame web view in its box.
				if (parts.Length == 2 && parts[0] == "webview" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.LobbyWebview = parts[1] == "on";
					}
					Console.WriteLine("GameServer: lobby web view " + parts[1]);
				}
				// "maintenance on|off": the web API tells starting (or retrying) clients that the game is in maintenance, or not.
				if (parts.Length == 2 && parts[0] == "maintenance" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.Maintenance = parts[1] == "on";
					}
					Console.WriteLine("GameServer: maintenance " + parts[1]);
				}
				// "offer on|off": from the next start of a client, the lobby shows (or not) the special offer sticker.
				if (parts.Length == 2 && parts[0] == "offer" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.SpecialOffer = parts[1] == "on";
					}
					Console.WriteLine("GameServer: special offer " + parts[1]);
				}
				// "boacompra on|off": the store lists BoaCompra among its payment methods (or not) from its next opening.
				if (parts.Length == 2 && parts[0] == "boacompra" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.BoaCompra = parts[1] == "on";
					}
					Console.WriteLine("GameServer: BoaCompra " + parts[1]);
				}
				// "gplus on|off": from the next start of a client, the login scene offers (or not) Google+ sign-in.
				if (parts.Length == 2 && parts[0] == "gplus" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.GPlusLogin = parts[1] == "on";
					}
					Console.WriteLine("GameServer: Google+ login " + parts[1]);
				}
				// "bingo BUYSECONDS BALLSECONDS": the buy phase and the time between balls of the rounds started after it.
				double buy, ball;
				if (parts.Length == 3 && parts[0] == "bingo" && double.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out buy)
					&& double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out ball))
				{
					lock (server.State.Sync)
					{
						server.State.BingoBuyTime = TimeSpan.FromSeconds(buy);
						server.State.BingoBallInterval = TimeSpan.FromSeconds(ball);
					}
					Console.WriteLine("GameServer: bingo buy " + buy + " s, ball every " + ball + " s");
				}
				// "tournament SEATS MINUTES": tournaments scheduled after it have SEATS seats (and the rounds that halve them to one winner), rounds
				// starting MINUTES apart (more than the one-minute pause); one that nobody has joined yet is scheduled again at once.
				int seats;
				double minutes;
				if (parts.Length == 3 && parts[0] == "tournament" && int.TryParse(parts[1], out seats) && seats >= 2
					&& double.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minutes) && minutes > 1)
				{
					lock (server.State.Sync)
					{
						Tournament t = server.Tournaments.Reshape(seats, TimeSpan.FromMinutes(minutes));
						Console.WriteLine("GameServer: tournaments of " + seats + " seats, rounds " + minutes + " min apart; " + t.Title + " starts at " + t.Rounds[0].Start.ToString("HH:mm:ss") + " UTC");
					}
				}
				// "nominations on|off": game rooms opened after it hold (or not) nominations, voted in each buy phase.
				if (parts.Length == 2 && parts[0] == "nominations" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.Bingo.Nominations = parts[1] == "on";
					}
					Console.WriteLine("GameServer: nominations " + parts[1]);
				}
				// "fortumo on|off": from the next start of a client, Fortumo carrier billing is enabled (payment.fortumo.enable), or not.
				if (parts.Length == 2 && parts[0] == "fortumo" && (parts[1] == "on" || parts[1] == "off"))
				{
					lock (server.State.Sync)
					{
						server.State.Fortumo = parts[1] == "on";
					}
					Console.WriteLine("GameServer: Fortumo " + parts[1]);
				}
				// "coins NICK N": that player's coins become N (as the admin would), pushed to the client.
				long coins;
				if (parts.Length == 3 && parts[0] == "coins" && long.TryParse(parts[2], out coins))
				{
					lock (server.State.Sync)
					{
						Account a = server.State.Accounts.Find(x => x.Nick == parts[1] || x.Id.ToString() == parts[1]);
						if (a != null)
						{
							a.Coins = coins;
							server.Sfs.PushUserVars(a);
						}
						Console.WriteLine(a == null ? "GameServer: no player " + parts[1] : "GameServer: " + a.Nick + " has " + coins + " coins");
					}
				}
				// "minversion N": clients older than game version N are told to update at their next login (minDeviceGameVersion).
				int version;
				if (parts.Length == 2 && parts[0] == "minversion" && int.TryParse(parts[1], out version))
				{
					lock (server.State.Sync)
					{
						server.State.MinGameVersion = version;
					}
					Console.WriteLine("GameServer: minimum game version " + version);
				}
				// "drop NICK": closes that player's socket; the session waits for a reconnection (reconnectionSeconds).
				if (parts.Length == 2 && parts[0] == "drop")
				{
					Session s = server.Sfs.Sessions.Find(x => x.Name == parts[1] || x.Account.Id.ToString() == parts[1]);
					if (s != null)
						s.Close();
					Console.WriteLine(s == null ? "GameServer: " + parts[1] + " is not online" : "GameServer: dropped " + parts[1]);
				}
				// "points NICK|ACCOUNTID N": adds N points to that player's week (as a won bingo round does), for the weekly ranking.
				int points;
				if (parts.Length == 3 && parts[0] == "points" && int.TryParse(parts[2], out points))
				{
					lock (server.State.Sync)
					{
						Account a = server.State.Accounts.Find(x => x.Nick == parts[1] || x.Id.ToString() == parts[1]);
						if (a != null)
							a.WeekPoints += points;
						Console.WriteLine(a == null ? "GameServer: no player " + parts[1] : "GameServer: " + a.Nick + " has " + a.WeekPoints + " week points");
					}
				}
				// "reconnect SECONDS": the reconnection time told to clients at their next login (0: a dropped client is lost).
				int seconds;
				if (parts.Length == 2 && parts[0] == "reconnect" && int.TryParse(parts[1], out seconds))
				{
					server.Sfs.ReconnectionSeconds = seconds;
					Console.WriteLine("GameServer: reconnection seconds " + seconds);
				}
				// "bundle NAME|none": from the next start of a client, the global properties list NAME (common_audio at start) as the initial master bundle.
				if (parts.Length == 2 && parts[0] == "bundle")
				{
					lock (server.State.Sync)
					{
						server.State.InitialBundle = parts[1] == "none" ? null : parts[1];
					}
					Console.WriteLine("GameServer: initial master bundle " + parts[1]);
				}
				if (parts.Length == 3 && parts[0] == "gift" && int.TryParse(parts[2], out cards))
				{
					lock (server.State.Sync)
					{
						Account a = server.State.Accounts.Find(x => x.Nick == parts[1] || x.Id.ToString() == parts[1]);
						Console.WriteLine(a == null ? "GameServer: no player " + parts[1]
							: "GameServer: gift " + Store.Give(server.State, a, "bingo.card.gift", cards, null).Id + " held for " + a.Nick);
					}
				}
			}
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
