/*
 * Drives a tournament button that keeps a local copy of the server's tournament state and opens an
 * info popup showing it. OnStart asks the current scene for tournament data. Replies arrive
 * through the server events subscribed in RegisterServerCommands, and the info, next and join
 * handlers rebuild the tournament and funnel into UpdateTournamentInfo. That method recomputes the
 * next round and refreshes an open popup. Update polls each frame and requests fresh data once the
 * next round's deadline passes. The tournamentDataRequested flag is set by each request and
 * cleared only in UpdateTournamentInfo, which keeps polling from firing a request every frame.
 */
namespace TaldaRio.Tournaments
{
	using Sfs2X.Entities.Data;

	public class WidgetTournamentButton : Button
	{	
		private Tournament activeTournament;
		private bool joined;
		private bool playing;
		private bool winner;
		private bool free;
		/// <summary>
		/// -1 is read as no round: Update only acts when this lies within the tournament's round
		/// list.
		/// </summary>
		private int nextRound = -1;

		/// <summary>
		/// True from a request until a reply reaches UpdateTournamentInfo, so Update does not
		/// repeat requests while one is pending.
		/// </summary>
		bool tournamentDataRequested = false;

		protected override void OnStart()
		{
			base.OnStart();

			// The handler reads the fields when touched, so the popup shows whatever state the
			// latest reply left.
			OnTouched = _ => OpenTournamentPopup();
			RequestTournamentData();
		}

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();

			this.SubscribeToServerEvent("tournament.info", this.OnTournamentInfo);
			this.SubscribeToServerEvent("tournament.next", this.OnTournamentNext);
			this.SubscribeToServerEvent("tournament.join", this.OnTournamentJoin);
			this.SubscribeToServerEvent("tournament.loseRound", this.OnTournamentLoseRound);
			this.SubscribeToServerEvent("tournament.winRound", this.OnTournamentWinRound);
			this.SubscribeToServerEvent("tournament.winTournament", this.OnTournamentWinTournament);
		}

		public void Update(){
			base.OnUpdate();

			var delta = 0L;
			if(CurrentScene != null && CurrentScene.HasTournamentNext &&
				activeTournament != null && this.nextRound > -1 && this.nextRound < this.activeTournament.Rounds.Count && !tournamentDataRequested)
			{
				// An active round counts down to its End, and any other round counts down to its
				// Start. For example, Start 1000 with adjusted server time 1005 gives delta -5,
				// which triggers a request.
				delta = (this.activeTournament.Rounds[this.nextRound].Active ? this.activeTournament.Rounds[this.nextRound].End : this.activeTournament.Rounds[this.nextRound].Start) - this.gameClient.AdjustedServerTime;
				if (delta <= 0) {
					this.RequestTournamentData();
				}
			}
		}

		void RequestTournamentData()
		{
			tournamentDataRequested = true;
			CurrentScene.RequestTournamentData();
		}

		private void OpenTournamentPopup()
		{
			if(!this.IsPopupOpen<PopupTournamentInfo>())
			{
				this.OpenPopup<PopupTournamentInfo>(p =>
				{
					p.Init(this.activeTournament, joined, playing, winner, free, nextRound);
				});
			}
		}

		private void OnTournamentNext(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params ["params"];

			ISFSObject tournament = resp.GetSFSObject("tournament");
			// A reply without a tournament leaves the previous tournament and flags as they were.
			if(tournament == null)
			{
				return;
			}

			if (tournament != null)
			{
				activeTournament = new Tournament(tournament);
			}


			// Only this reply carries all four flags; the info reply leaves them as they are, and
			// the join reply sets only joined and playing.
			this.joined = resp.GetBool("joined");
			this.playing = resp.GetBool("playing");
			this.winner = resp.GetBool("winner");
			this.free = resp.GetBool("free");

			UpdateTournamentInfo();
		}

		private void OnTournamentInfo(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params["params"];

			ISFSObject tournament = resp.GetSFSObject("tournament");
			if (tournament != null)
			{
				activeTournament = new Tournament(tournament);
			}
			else
			{
				// A reply without a tournament clears the stored one, so the popup is given null.
				activeTournament = null;
			}

			UpdateTournamentInfo();
		}

		private void OnTournamentJoin(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params ["params"];
			UnityEngine.Debug.LogWarning("Tournament.join" + resp.GetDump(true));

			ISFSObject tournament = resp.GetSFSObject("tournament");
			if(tournament != null)
			{
				activeTournament = new Tournament(tournament);
			}
			else
			{
				activeTournament = null;
			}

			this.joined = resp.GetBool("joined");
			this.playing = resp.GetBool("playing");

			UpdateTournamentInfo();
		}

		private void OnTournamentLoseRound(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params ["params"];
			UnityEngine.Debug.LogWarning("Tournament.loseRound" + resp.GetDump(true));

			// Losing or winning a round changes the schedule, so the full state is requested again
			// rather than patched here.
			RequestTournamentData();
		}

		private void OnTournamentWinRound(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params ["params"];
			UnityEngine.Debug.LogWarning("Tournament.winRound" + resp.GetDump(true));
		
			RequestTournamentData();
		}

		private void OnTournamentWinTournament(ServerCommand command)
		{
			SFSObject resp = (SFSObject)command.SmartFoxEvent.Params["params"];
			UnityEngine.Debug.LogWarning("Tournament.winTournament" + resp.GetDump(true));
		}


		private void UpdateTournamentInfo()
		{
			tournamentDataRequested = false;
			// Recomputed on every reply so that Update's countdown follows the newest round list.
			nextRound = GameClient.GetTournamentNextRound(this.activeTournament);
			if(this.IsPopupOpen<PopupTournamentInfo>())
			{
				PopupTournamentInfo popupTournamentInfo =  CurrentScene.FindPopup<PopupTournamentInfo>();
				// Passes the same arguments as OpenTournamentPopup, so an open popup matches what
				// a fresh one would show.
				popupTournamentInfo.Init(this.activeTournament, this.joined, this.playing, this.winner, this.free, nextRound);
			}

		}
	}
}
