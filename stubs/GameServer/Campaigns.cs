// Stand-in for the game's campaign service: the lobby's campaigns (campaign.list, campaign.showed, campaign.grantFastPromo)
// and the decision-point campaigns of the web API (/api/campaign/{game}/{platform}[/show|/action/{id}], /campaign/{game}/{platform}).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	// A campaign: shown in a lobby zone (campaign.list, Zone >= 0) and/or at a decision point (web API, Point).
	// Kind: 0 native (a popup: generic with Destination, or a Pack), 1 HTML (a page, its accept runs Command), 2 command.
	public class Campaign
	{
		public int Id;
		public int Order;
		public int Zone = -1;
		public string Point;
		public int Kind;
		public string Title;
		public string Message;
		public byte Destination = 255;
		public string Url;
		public string ExtraInfo;
		public CurrencyPack Pack;
		public string Command;
		public JObject Content = new JObject();
		public DateTime Start = DateTime.UtcNow.AddDays(-1);
	}

	// A show or a decision of a player: Decision null for a show, else 0 accept, 1 reject (ActionDecisionType).
	public class CampaignRecord
	{
		public long AccountId;
		public int CampaignId;
		public int? Decision;
	}

	public class Campaigns
	{
		// Lobby zones (Scene.CampaignZone) and destinations (CampaignGenericWidget) the stand-in's campaigns use.
		public const int ZoneLogin = 0, ZoneNoCoins = 8;
		public const byte DestinationCoins = 3;
		// The Christmas lottery (CampaignGenericWidget): its reward action, tickets 0..LotteryTickets - 1 and their price in coins.
		public const string LotteryAction = "campaign.christmasLottery";
		public const int LotteryTickets = 100000;
		public const long LotteryPrice = 20000;

		readonly State state;
		readonly SfsServer sfs;
		readonly WebApi web;
		public readonly List<CampaignRecord> Records = new List<CampaignRecord>();
		// Fast promos by code: the coins each gives, once a player.
		public readonly Dictionary<string, long> Promos = new Dictionary<string, long> { { "WELCOME", 1000 } };
		readonly HashSet<string> promosUsed = new HashSet<string>();

		public Campaigns(State state, SfsServer sfs, WebApi web)
		{
			this.state = state;
			this.sfs = sfs;
			this.web = web;
			sfs.On("campaign.list", List);
			sfs.On("campaign.showed", Showed);
			sfs.On("campaign.grantFastPromo", GrantFastPromo);
			web.Routes.Add(Route);
			state.Campaigns.Add(new Campaign { Id = 1, Order = 1, Zone = ZoneLogin, Title = "More coins", Message = "Top up your coins and keep playing!", Destination = DestinationCoins });
			state.Campaigns.Add(new Campaign { Id = 2, Order = 2, Zone = ZoneNoCoins, Point = "NO_COINS", Title = "Starter pack", Message = "Coins at a better price", Pack = state.Packs[1], Command = "payment.pack" });
			state.Campaigns.Add(new Campaign { Id = 3, Order = 3, Point = "OPEN_COINS_STORE", Kind = 1, Title = "Weekend offer", Message = "Double coins this weekend", Url = "/campaign/{gameName}/{environment}", Command = "open.store", Content = new JObject { ["type"] = "coins" } });
			state.Campaigns.Add(new Campaign { Id = 4, Order = 4, Point = "LOGIN", Kind = 2, Title = "Invite your friends", Command = "open.friends" });
		}

		// Switches the Christmas lottery campaign on (shown first at login), once.
		public void AddLottery()
		{
			if (!state.Campaigns.Any(c => c.ExtraInfo == LotteryAction))
			{
				state.Campaigns.Insert(0, new Campaign { Id = 5, Order = 0, Zone = ZoneLogin, Title = "Christmas lottery", Message = "Pick your number for the Christmas draw", ExtraInfo = LotteryAction });
			}
		}

		// A command campaign carrying that command and content, put first on the decision point so that its next knock runs it.
		public Campaign AddCommand(string point, string command, JObject content)
		{
			var c = new Campaign { Id = state.Campaigns.Max(x => x.Id) + 1, Point = point, Kind = 2, Title = command, Command = command, Content = content };
			state.Campaigns.Insert(0, c);
			return c;
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		// c: the campaigns {id, ord, di, onlyShow, extraInfo}; a: their ads {id, c: [campaign ids], ts zone, z 0, gr generic, tit, m, g image,
		// d destination, url}; pk: their packs {ad: [ad ids], paymentUid, title, description, be benefits, formatPrice}. An ad's id is its campaign's.
		void List(Session s, ISFSObject p, Room room)
		{
			var campaigns = SFSArray.NewInstance();
			var ads = SFSArray.NewInstance();
			var packs = SFSArray.NewInstance();
			foreach (Campaign c in state.Campaigns.Where(c => c.Zone >= 0 && c.Kind == 0))
			{
				var obj = SFSObject.NewInstance();
				obj.PutInt("id", c.Id);
				obj.PutInt("ord", c.Order);
				obj.PutLong("di", Millis(c.Start));
				obj.PutBool("onlyShow", true);
				if (c.ExtraInfo != null)
				{
					obj.PutUtfString("extraInfo", c.ExtraInfo);
				}
				campaigns.AddSFSObject(obj);
				var ad = SFSObject.NewInstance();
				ad.PutInt("id", c.Id);
				ad.PutIntArray("c", new[] { c.Id });
				ad.PutByte("ts", (byte)c.Zone);
				ad.PutByte("z", 0);
				ad.PutBool("gr", c.Pack == null);
				ad.PutUtfString("tit", c.Title);
				ad.PutUtfString("m", c.Message);
				ad.PutUtfString("g", "http://127.0.0.1:" + web.Port + "/campaign/image/" + c.Id + ".png");
				ad.PutByte("d", c.Destination);
				if (c.Url != null)
				{
					ad.PutUtfString("url", c.Url);
				}
				ads.AddSFSObject(ad);
				if (c.Pack != null)
				{
					packs.AddSFSObject(PackObject(c));
				}
			}
			var res = SFSObject.NewInstance();
			res.PutSFSArray("c", campaigns);
			res.PutSFSArray("a", ads);
			res.PutSFSArray("pk", packs);
			sfs.Reply(s, "campaign.list", res);
		}

		ISFSObject PackObject(Campaign c)
		{
			var pack = SFSObject.NewInstance();
			pack.PutIntArray("ad", new[] { c.Id });
			pack.PutUtfString("paymentUid", c.Pack.Sku);
			pack.PutUtfString("title", c.Title);
			pack.PutUtfString("description", c.Message);
			var benefits = SFSArray.NewInstance();
			benefits.AddSFSObject(State.Benefit(1, 2, c.Pack.CurrencyType == 0 ? "lobby.coins" : "lobby.credits", c.Pack.Amount));
			pack.PutSFSArray("be", benefits);
			pack.PutUtfString("formatPrice", c.Pack.Price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + c.Pack.Iso);
			return pack;
		}

		// ad: the ad shown; a: whether the player accepted it (else it was only shown).
		void Showed(Session s, ISFSObject p, Room room)
		{
			Campaign c = state.Campaigns.FirstOrDefault(x => x.Id == p.GetInt("ad"));
			if (c != null)
			{
				Records.Add(new CampaignRecord { AccountId = s.Account.Id, CampaignId = c.Id, Decision = p.GetBool("a") ? 0 : (int?)null });
			}
		}

		// promo: a code; status: granted (its coins added), used (already by this player) or unknown.
		void GrantFastPromo(Session s, ISFSObject p, Room room)
		{
			string code = p.GetUtfString("promo") ?? string.Empty;
			long coins;
			string status = !Promos.TryGetValue(code, out coins) ? "unknown" : !promosUsed.Add(s.Account.Id + "/" + code) ? "used" : "granted";
			if (status == "granted")
			{
				s.Account.Coins += coins;
				sfs.PushUserVars(s);
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("status", status);
			sfs.Reply(s, "campaign.grantFastPromo", res);
		}

		// The decision tree of a campaign (CampaignData): action decision ids are the campaign's id * 10 + 1 (root), + 2 (after accept).
		JObject Tree(Campaign c)
		{
			int root = c.Id * 10 + 1;
			var actions = new JArray();
			var tree = new JObject { ["id"] = root, ["idCampaign"] = c.Id, ["idAction"] = root };
			JObject command = c.Command == null ? null : new JObject { ["id"] = c.Command, ["name"] = c.Command, ["version"] = "1" };
			JObject content = c.Pack == null ? c.Content : new JObject { ["paymentUid"] = c.Pack.Sku };
			var translations = new JObject { ["en"] = new JObject { ["shortDescription"] = c.Title, ["description"] = c.Message ?? string.Empty } };
			if (c.Kind == 1)
			{
				tree["url"] = c.Url + "?campaign=" + c.Id;
				tree["ACCEPT"] = new JObject { ["id"] = root + 1, ["idCampaign"] = c.Id, ["idAction"] = root + 1 };
				actions.Add(new JObject { ["id"] = root, ["type"] = 1, ["name"] = c.Title, ["translations"] = translations });
				actions.Add(new JObject { ["id"] = root + 1, ["type"] = 2, ["name"] = c.Command, ["actionCommand"] = command, ["content"] = content });
			}
			else
			{
				var action = new JObject { ["id"] = root, ["type"] = c.Kind, ["name"] = c.Title, ["content"] = content, ["translations"] = translations };
				if (command != null)
				{
					action["actionCommand"] = command;
				}
				actions.Add(action);
			}
			return new JObject { ["tree"] = tree, ["actions"] = actions };
		}

		static Tuple<int, object> Json(int status, JToken json)
		{
			return Tuple.Create(status, (object)json.ToString(Formatting.None));
		}

		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			if (seg.Length == 3 && seg[0] == "campaign" && seg[1] == "image")
			{
				return Tuple.Create(200, (object)Social.BlankPng(1, 1));
			}
			bool api = seg.Length >= 4 && seg[0] == "api" && seg[1] == "campaign";
			if (!api && !(seg.Length == 3 && seg[0] == "campaign"))
			{
				return null;
			}
			string token;
			Account me = state.FindByToken(args.TryGetValue("talsavikToken", out token) ? token : null);
			if (me == null)
			{
				return Json(401, new JObject { ["error"] = "invalid_token" });
			}
			int id;
			string arg;
			if (!api)
			{
				// The page of an HTML campaign (its action's url).
				Campaign page = int.TryParse(args.TryGetValue("campaign", out arg) ? arg : null, out id) ? state.Campaigns.FirstOrDefault(c => c.Id == id) : null;
				return page == null ? Json(404, new JObject { ["error"] = "unknown_campaign" })
					: Tuple.Create(200, (object)string.Format("<html><body><h1>{0}</h1><p>{1}</p></body></html>", page.Title, page.Message));
			}
			if (seg.Length == 4 && method == "GET")
			{
				// The campaign of a decision point, "{}" when none.
				string point = args.TryGetValue("decisionPoint", out arg) ? arg : null;
				Campaign c = state.Campaigns.FirstOrDefault(x => x.Point != null && x.Point == point);
				return Json(200, c == null ? new JObject() : Tree(c));
			}
			if (seg.Length == 6 && (seg[4] == "show" || seg[4] == "action") && int.TryParse(seg[5], out id))
			{
				Campaign c = state.Campaigns.FirstOrDefault(x => x.Id == id / 10);
				int decision = 0;
				if (c == null || (seg[4] == "action" && !int.TryParse(args.TryGetValue("decision", out arg) ? arg : null, out decision)))
				{
					return Json(400, new JObject { ["error"] = "unknown_decision" });
				}
				Records.Add(new CampaignRecord { AccountId = me.Id, CampaignId = c.Id, Decision = seg[4] == "show" ? (int?)null : decision });
				return Json(200, new JObject { ["recorded"] = true });
			}
			return null;
		}
	}
}
