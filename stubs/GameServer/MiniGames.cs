// Stand-in for the game's mini games and content services: the quiz (minigame.quiz, minigame.quizStart, minigame.answer),
// the downloadable locale files (/api/locales/{category}/{file}/lastUpdate and /{culture}) and the remote graphics of
// the themes (/graphicsResources/mobile/{game}/themes/{theme}/..., blank PNGs for the themes the server has pictures of)
// and the special offer's background (/graphicsResources/mobile/{game}/widgets/special_offer_bg, blank).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sfs2X.Entities.Data;

namespace GameServer
{
	public class MiniGames
	{
		public class Question
		{
			public string Text;
			public string[] Answers;
			public int Right;
		}

		// A player's quiz: the question asked (null when none), how many were asked, and when the next free one comes.
		class Quiz
		{
			public Question Asked;
			public int Count;
			public DateTime NextFree;
		}

		readonly State state;
		readonly SfsServer sfs;
		readonly Dictionary<long, Quiz> quizzes = new Dictionary<long, Quiz>();

		public readonly List<Question> Questions = new List<Question>
		{
			new Question { Text = "How many balls are there in a 90-ball bingo?", Answers = new[] { "75", "90", "100" }, Right = 1 },
			new Question { Text = "How many numbers are on a 75-ball bingo card?", Answers = new[] { "24", "25", "15" }, Right = 0 },
			new Question { Text = "Which number is called 'legs eleven'?", Answers = new[] { "7", "22", "11" }, Right = 2 },
		};
		public long QuizCost = 200;
		public string QuizCurrency = "lobby.coins";
		public long QuizPrize = 500;
		public TimeSpan FreeQuizPeriod = TimeSpan.FromHours(4);

		// Downloadable locale files: file name -> culture -> key -> text, and when they last changed (ms).
		public readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> LocaleFiles = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>
		{
			["common"] = new Dictionary<string, Dictionary<string, string>>
			{
				["en_GB"] = new Dictionary<string, string>
				{
					["LobbyScene.PlayNow"] = "Play now",
					["LobbyScene.Quizz"] = "Quiz",
					["PopupQuizz.Right"] = "Right answer! +500 coins",
				},
				["es_ES"] = new Dictionary<string, string>
				{
					["LobbyScene.PlayNow"] = "Jugar ya",
					["LobbyScene.Quizz"] = "Preguntas",
					["PopupQuizz.Title"] = "Pregunta",
					["PopupQuizz.Right"] = "¡Correcto!",
					["PopupQuizz.Wrong"] = "Respuesta incorrecta",
					["LobbyScene.QuizzGHFree"] = "Gratis",
				},
			},
		};
		public long LocaleUpdate = 1700000000000;
		public readonly HashSet<string> ThemesWithPictures = new HashSet<string> { "default", "christmas" };
		public readonly List<string> Downloads = new List<string>();

		public MiniGames(State state, SfsServer sfs, WebApi web)
		{
			this.state = state;
			this.sfs = sfs;
			web.Routes.Add(Route);
			sfs.On("minigame.quiz", QuizInfo);
			sfs.On("minigame.quizStart", QuizStart);
			sfs.On("minigame.answer", Answer);
		}

		static long Millis(DateTime time)
		{
			return (long)(time - DateTime.UnixEpoch).TotalMilliseconds;
		}

		Quiz QuizOf(Account a)
		{
			Quiz q;
			if (!quizzes.TryGetValue(a.Id, out q))
			{
				quizzes[a.Id] = q = new Quiz { NextFree = DateTime.UtcNow };
			}
			return q;
		}

		void QuizInfo(Session s, ISFSObject p, Room room)
		{
			var config = SFSObject.NewInstance();
			config.PutLong("cost", QuizCost);
			config.PutUtfString("costCurrency", QuizCurrency);
			var quiz = SFSObject.NewInstance();
			quiz.PutSFSObject("config", config);
			var res = SFSObject.NewInstance();
			res.PutLong("nextFreeQuiz", Millis(QuizOf(s.Account).NextFree));
			res.PutSFSObject("quiz", quiz);
			sfs.Reply(s, "minigame.quiz", res);
		}

		// Free when due (the next free one comes a period later), else paid from coins or credits; then the next question.
		void QuizStart(Session s, ISFSObject p, Room room)
		{
			Account a = s.Account;
			Quiz q = QuizOf(a);
			DateTime now = DateTime.UtcNow;
			if (now >= q.NextFree)
			{
				q.NextFree = now + FreeQuizPeriod;
			}
			else
			{
				bool coins = QuizCurrency == "lobby.coins";
				if ((coins ? a.Coins : a.Credits) < QuizCost)
				{
					QuizInfo(s, p, room);
					return;
				}
				if (coins)
				{
					a.Coins -= QuizCost;
				}
				else
				{
					a.Credits -= QuizCost;
				}
				sfs.PushUserVars(s);
			}
			q.Asked = Questions[q.Count++ % Questions.Count];
			var responses = SFSArray.NewInstance();
			for (int i = 0; i < q.Asked.Answers.Length; i++)
			{
				var r = SFSObject.NewInstance();
				r.PutUtfString("text", q.Asked.Answers[i]);
				r.PutInt("position", i);
				responses.AddSFSObject(r);
			}
			var res = SFSObject.NewInstance();
			res.PutUtfString("question", q.Asked.Text);
			res.PutSFSArray("responses", responses);
			sfs.Reply(s, "minigame.quizStart", res);
		}

		// One answer a question: right wins the prize; the reply says which position was right.
		void Answer(Session s, ISFSObject p, Room room)
		{
			Quiz q = QuizOf(s.Account);
			if (q.Asked == null)
			{
				return;
			}
			bool correct = p.GetInt("position") == q.Asked.Right;
			var res = SFSObject.NewInstance();
			res.PutBool("correct", correct);
			res.PutInt("position", q.Asked.Right);
			q.Asked = null;
			if (correct)
			{
				s.Account.Coins += QuizPrize;
				sfs.PushUserVars(s);
			}
			sfs.Reply(s, "minigame.answer", res);
		}

		// The locale files and the theme pictures; null for other paths.
		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			Dictionary<string, Dictionary<string, string>> file;
			if (seg.Length == 5 && seg[0] == "api" && seg[1] == "locales" && LocaleFiles.TryGetValue(seg[3], out file))
			{
				if (seg[4] == "lastUpdate")
				{
					return Tuple.Create(200, (object)LocaleUpdate.ToString());
				}
				Dictionary<string, string> texts;
				if (!file.TryGetValue(seg[4], out texts))
				{
					return Tuple.Create(404, (object)"no locale");
				}
				Downloads.Add(string.Join("/", seg));
				var sb = new StringBuilder("__last_update__=" + LocaleUpdate + "\n");
				foreach (var pair in texts)
				{
					sb.Append(pair.Key).Append('=').Append(pair.Value.Replace("\n", "\\n")).Append('\n');
				}
				return Tuple.Create(200, (object)sb.ToString());
			}
			if (seg.Length >= 7 && seg[0] == "graphicsResources" && seg[2] == state.GameName && seg[3] == "themes")
			{
				if (!ThemesWithPictures.Contains(seg[4]))
				{
					return Tuple.Create(404, (object)"no picture");
				}
				Downloads.Add(string.Join("/", seg));
				return Tuple.Create(200, (object)(seg[6] == "logo" ? Social.BlankPng(32, 16) : Social.BlankPng(64, 64)));
			}
			if (seg.Length == 5 && seg[0] == "graphicsResources" && seg[2] == state.GameName && seg[3] == "widgets" && seg[4] == "special_offer_bg")
			{
				return Tuple.Create(200, (object)Social.BlankPng(200, 70));
			}
			return null;
		}
	}
}
