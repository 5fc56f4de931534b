// Stand-in for the game's SmartFox extension, chat area: lobby.message (lobby, game room and private chat) and lobby.report.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class Chat
	{
		// A chat report: who sent it, the reporter's words and the chat text it was about.
		public class Report
		{
			public long ReporterId;
			public string Message;
			public string ChatText;
			public DateTime Time;
		}

		public const string LobbyGroup = "chats";
		public const int MaxLength = 256;

		readonly State state;
		readonly SfsServer sfs;
		public readonly List<Report> Reports = new List<Report>();

		public Chat(State state, SfsServer sfs)
		{
			this.state = state;
			this.sfs = sfs;
			sfs.On("lobby.message", Message);
			sfs.On("lobby.report", ReportChat);
		}

		// m text, l locale, id the addressee of a private message (needs the lobby.chat.private benefit).
		// Sent on as z (LOBBY or the game room's group) and d = [text, locale, time, room id, sender, benefits],
		// sender = [user id, nick, country, week points, level, experience, account id].
		void Message(Session s, ISFSObject p, Room room)
		{
			string text = (p.GetUtfString("m") ?? string.Empty).Trim();
			if (text.Length == 0)
			{
				return;
			}
			if (text.Length > MaxLength)
			{
				text = text.Substring(0, MaxLength);
			}
			Account a = s.Account;
			Room game = s.Rooms.FirstOrDefault(r => r.IsGame);
			List<Session> to;
			if (p.ContainsKey("id"))
			{
				Session other = sfs.FindSession(Convert.ToInt64(p.GetData("id").Data));
				if (other == null || !a.Benefits.Any(b => b.GetUtfString("de") == "lobby.chat.private"))
				{
					return;
				}
				to = new List<Session> { s, other };
			}
			else if (game != null)
			{
				to = game.Users.ToList();
			}
			else
			{
				to = sfs.Sessions.Where(o => o.Groups.Contains(LobbyGroup) || o.Rooms.Contains(state.Lobby)).ToList();
			}

			var sender = SFSArray.NewInstance();
			sender.AddInt(s.Id);
			sender.AddUtfString(a.Nick);
			sender.AddUtfString(a.Country);
			sender.AddInt((int)a.WeekPoints);
			sender.AddInt(a.Level);
			sender.AddLong(a.Experience);
			sender.AddLong(a.Id);
			var benefits = SFSArray.NewInstance();
			foreach (ISFSObject b in a.Benefits)
			{
				benefits.AddSFSObject(b);
			}
			var d = SFSArray.NewInstance();
			d.AddUtfString(text);
			d.AddUtfString(p.GetUtfString("l") ?? string.Empty);
			d.AddLong((long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds);
			d.AddInt(game != null ? game.Id : state.Lobby.Id);
			d.AddSFSArray(sender);
			d.AddSFSArray(benefits);
			var res = SFSObject.NewInstance();
			res.PutUtfString("z", game != null ? game.GroupId : "LOBBY");
			res.PutSFSArray("d", d);
			foreach (Session o in to.Distinct())
			{
				sfs.Reply(o, "lobby.message", res);
			}
		}

		// m what the reporter says, h the chat text reported (PopupReportChat): recorded for the moderators.
		void ReportChat(Session s, ISFSObject p, Room room)
		{
			Reports.Add(new Report { ReporterId = s.Account.Id, Message = p.GetUtfString("m"), ChatText = p.GetUtfString("h"), Time = DateTime.UtcNow });
			Console.WriteLine("GameServer: chat report from " + s.Account.Nick + ": " + p.GetUtfString("m"));
		}
	}
}
