using System.Linq;
using GameServer;
using TaldaRio;
using Xunit;

namespace Game.Tests.Campaigns
{
	public class CampaignTests
	{
		/// <summary>
		/// A null decision matches only records without a decision, that is, shows.
		/// </summary>
		static int RecordsOf(GameRun run, long account, int campaign, int? decision)
		{
			lock (run.Server.State.Sync)
			{
				return run.Server.Campaigns.Records.Count(r => r.AccountId == account && r.CampaignId == campaign && r.Decision == decision);
			}
		}

		// After login the lobby's login campaign (campaign.list) opens in its popup and the server records the show.
		[Fact]
		public void LoginCampaignOpensAndRecordsTheShow()
		{
			using (var run = new GameRun())
			{
				Account account = Connection.LoginTests.LogIn(run);
				// The campaign waits for the popups open before it (the lobby's welcome and tutorial ...): the player closes them.
				Assert.NotNull(run.WaitForPopup<PopupCampaignSingle>(null, 30));
				Assert.Equal("More coins", GameRun.Find<PopupCampaignSingle>().GetChildLabel("LabelTitle").text);
				// Exactly one show of campaign 1 is recorded, not one per popup that opens.
				Assert.True(run.RunUntil(() => RecordsOf(run, account.Id, 1, null) == 1));
			}
		}

		// Decision points (campaigns v2): the login point's command campaign is accepted, the server records the action
		// and its command open.friends opens the friends popup.
		[Fact]
		public void CommandCampaignRecordsTheActionAndRunsItsCommand()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					// Set before login, so the client takes the decision-point path from its first
					// request.
					run.Server.State.CampaignsV2 = true;
				}
				Account account = Connection.LoginTests.LogIn(run);
				// One record of campaign 4 with decision 0 for this account.
				Assert.True(run.RunUntil(() => RecordsOf(run, account.Id, 4, 0) == 1, 30));
				Assert.True(run.RunUntil(() => GameRun.Find<PopupInviteFriends>() != null));
			}
		}

		// Leaving a room where no game ended knocks no decision point again: the login point's campaign ran once.
		[Fact]
		public void LeavingARoomDoesNotRerunTheLoginCampaign()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.CampaignsV2 = true;
				}
				Account account = Bingo.BingoTests.EnterRoom(run, 30);
				Assert.True(run.RunUntil(() => RecordsOf(run, account.Id, 4, 0) == 1, 30));
				Program.Click("BingoGameScene/ButtonBack");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupExitGame>() != null, 10));
				run.RunUntil(() => false, 1);
				Program.Click("PopupExitGame/ButtonAccept");
				Assert.True(run.RunUntil(() => GameRun.Find<LobbyScene>() != null && !Traveler.IsTraveling, 30));
				// Three more seconds give a second run of the login point time to be recorded
				// before the count is checked.
				run.RunUntil(() => false, 3);
				Assert.Equal(1, RecordsOf(run, account.Id, 4, 0));
			}
		}

		// The open.tournament command asks for the next tournament and opens its popup.
		[Fact]
		public void OpenTournamentCommandOpensTheTournamentPopup()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.CampaignsV2 = true;
					// Added before login, under the same lock, so the login point's answer already
					// carries the command.
					run.Server.Campaigns.AddCommand("LOGIN", "open.tournament", new Newtonsoft.Json.Linq.JObject());
				}
				Connection.LoginTests.LogIn(run);
				Assert.NotNull(run.WaitForPopup<TaldaRio.Tournaments.PopupTournamentInfo>(null, 30));
			}
		}

		// The Christmas lottery: a digit arrow changes the ticket, accept asks to pay its price, and the server draws that ticket.
		[Fact]
		public void LotteryTicketIsPickedWithTheArrowsAndBought()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.Campaigns.AddLottery();
					// 30000 coins cover the ticket's 20,000 price.
					run.Server.State.InitialCoins = 30000;
				}
				Account account = Connection.LoginTests.LogIn(run);
				Assert.NotNull(run.WaitForPopup<PopupCampaignSingle>(null, 30));
				const string digits = "PopupCampaignSingle/WidgetCampaignGeneric/LotteryNumberSelectorWidget(Clone)/Content/";
				// The fifth digit's widget appearing means the selector is built; the extra second
				// lets it settle before clicking.
				Assert.True(run.RunUntil(() => Program.Find(digits + "number_4") != null));
				run.RunUntil(() => false, 1);
				// Right on the first digit and left on the fifth give the ticket 22344 asked about
				// below.
				Program.Click(digits + "number_0/ButtonRight");
				Program.Click(digits + "number_4/ButtonLeft");
				Program.Click("PopupCampaignSingle/WidgetCampaignGeneric/ButtonAccept");
				Assert.True(run.RunUntil(() => GameRun.Find<PopupGeneric>() != null));
				Assert.Equal("Buy ticket 22344 for 20,000 Coins?", GameRun.Find<PopupGeneric>().GetChildLabel("LabelDesc").text);
				Program.Click("PopupGeneric/ButtonAccept");
				// The server's ticket is read under its lock on every poll.
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return account.LotteryTicket == 22344; } }));
				Assert.True(run.RunUntil(() => GameRun.Find<PopupError>()?.GetChildLabel("LabelText").text == "Your ticket 22344 is in the draw. Good luck!"));
			}
		}

		// A decision point with no campaign: the server answers {} and nothing opens or is recorded.
		[Fact]
		public void PointWithNoCampaignOpensNothing()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					run.Server.State.CampaignsV2 = true;
					// With every LOGIN campaign gone, the login point has nothing to return.
					run.Server.State.Campaigns.RemoveAll(c => c.Point == "LOGIN");
				}
				Connection.LoginTests.LogIn(run);
				// Waits for the campaign request itself, so the checks below cannot pass only
				// because it was not yet sent.
				Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) { return run.Server.Web.Requests.Any(p => p.StartsWith("/api/campaign/")); } }, 30));
				run.RunUntil(() => false, 2);
				Assert.Null(GameRun.Find<PopupInviteFriends>());
				Assert.Null(GameRun.Find<PopupCampaignWebview>());
				Assert.Null(GameRun.Find<PopupCampaign>());
				lock (run.Server.State.Sync)
				{
					Assert.Empty(run.Server.Campaigns.Records);
				}
			}
		}
	}
}
