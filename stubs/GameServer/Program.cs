// Stand-in for the game's servers: the console program (`dotnet run --project stubs/GameServer [--http PORT] [--sfs PORT]`).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int http = 8080, sfs = 9933;
			for (int i = 0; i < args.Length; i += 2)
			{
				int port;
				if (i + 1 >= args.Length || !int.TryParse(args[i + 1], out port) || (args[i] != "--http" && args[i] != "--sfs"))
				{
					Console.Error.WriteLine("Usage: GameServer [--http PORT] [--sfs PORT]");
					return 2;
				}
				if (args[i] == "--http")
				{
					http = port;
				}
				else
				{
					sfs = port;
				}
			}
			var server = new Server(http, sfs);
			server.Start();
			Console.WriteLine("GameServer: web API on http://127.0.0.1:{0}/, SmartFox on 127.0.0.1:{1}", server.HttpPort, server.SfsPort);
			// Typed commands: "gift NICK CARDS" holds a gift of bingo cards for that player (as the admin would).
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				int cards;
				if (parts.Length == 3 && parts[0] == "gift" && int.TryParse(parts[2], out cards))
				{
					lock (server.State.Sync)
					{
						Account a = server.State.Accounts.Find(x => x.Nick == parts[1]);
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
