// Stand-in for the game's servers: the SmartFox server and the web API together, startable in-process (tests) or by Program.
namespace GameServer
{
	public class Server
	{
		readonly int httpPort;
		readonly int sfsPort;
		readonly int secondSfsPort;

		public State State { get; private set; }
		public SfsServer Sfs { get; private set; }
		public WebApi Web { get; private set; }
		public Lobby Lobby { get; private set; }
		public Store Store { get; private set; }
		public Rooms Rooms { get; private set; }
		public Bingo Bingo { get; private set; }
		public Bonus Bonus { get; private set; }
		public Social Social { get; private set; }
		public Chat Chat { get; private set; }
		public Tournaments Tournaments { get; private set; }
		public Campaigns Campaigns { get; private set; }
		public Push Push { get; private set; }
		public MiniGames MiniGames { get; private set; }
		public Tracking Tracking { get; private set; }
		public SignIn SignIn { get; private set; }
		public int HttpPort { get { return Web.Port; } }
		public int SfsPort { get { return Sfs.Port; } }
		// The second host's SmartFox port (host id 2 in the lobby's host list).
		public int SecondSfsPort { get; private set; }
		public string WebUrl { get { return "http://127.0.0.1:" + HttpPort; } }

		// Port 0: a free port is chosen (read it from HttpPort / SfsPort after Start). The second host's port is sfsPort + 1 unless given.
		public Server(int httpPort = 8080, int sfsPort = 9933, State state = null, int? secondSfsPort = null)
		{
			this.httpPort = httpPort;
			this.sfsPort = sfsPort;
			this.secondSfsPort = secondSfsPort ?? (sfsPort == 0 ? 0 : sfsPort + 1);
			State = state ?? new State();
			Sfs = new SfsServer(State);
			Web = new WebApi(State, () => Sfs.Port);
			Lobby = new Lobby(State, Sfs);
			Store = new Store(State, Sfs);
			Web.AccountChanged = Sfs.PushUserVars;
			Rooms = new Rooms(State, Sfs, Web);
			Bingo = new Bingo(State, Sfs);
			Bonus = new Bonus(State, Sfs);
			Social = new Social(State, Sfs, Web);
			Bingo.Social = Social;
			Bingo.Bonus = Bonus;
			Chat = new Chat(State, Sfs);
			Tournaments = new Tournaments(State, Sfs, Bingo);
			Campaigns = new Campaigns(State, Sfs, Web);
			MiniGames = new MiniGames(State, Sfs, Web);
			Push = new Push(Web);
			Tracking = new Tracking(Web);
			SignIn = new SignIn(State, Web);
		}

		public void Start()
		{
			Sfs.Start(sfsPort);
			SecondSfsPort = Sfs.Start(secondSfsPort, 2);
			Web.Start(httpPort);
			lock (State.Sync)
			{
				Lobby.SetHosts(Sfs.Port, SecondSfsPort);
			}
		}

		public void Stop()
		{
			Bingo.Stop();
			Tournaments.Stop();
			Web.Stop();
			Sfs.Stop();
		}
	}
}
