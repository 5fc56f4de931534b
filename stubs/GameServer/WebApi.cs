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
					string header;
					while (!string.IsNullOrEmpty(header = ReadLine(stream)))
					{
						int colon = header.IndexOf(':');
						if (colon > 0 && header.Substring(0, colon).Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
						{
							int.TryParse(header.Substring(colon + 1).Trim(), out length);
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
					string answer = Route(target, Encoding.UTF8.GetString(body), out status, out contentType);
					byte[] payload = Encoding.UTF8.GetBytes(answer);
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

		string Route(string target, string body, out int status, out string contentType)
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
					return SfsConfig(seg[2]);
				}
				if (seg.Length == 4 && seg[0] == "home" && seg[1] == "game" && seg[3] == "maintenance")
				{
					return new JObject { ["maintenance"] = state.Maintenance }.ToString(Formatting.None);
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
						["lobby_webview_show"] = false,
					},
					["support"] = new JObject { ["email"] = "support@127.0.0.1" },
					["enable_lag_disconnect"] = true,
					["review_version"] = -1,
					["cache"] = new JObject { ["version"] = 0 },
					["reporter"] = new JObject { ["enable"] = false, ["log_lines"] = 100 },
					["notifications"] = new JObject { ["inappenabled"] = true, ["alwaysenabled"] = true },
					["defaultgamemodeindex"] = 0,
				},
				["ad_service"] = new JObject { ["providers"] = new JArray() },
				["tracking"] = new JObject
				{
					["appsflyer"] = new JObject { ["enabled"] = false },
					["deltadna"] = new JObject { ["enabled"] = false },
				},
				["payment"] = new JObject { ["fortumo"] = new JObject { ["enable"] = false } },
				["gplus_login_enabled"] = false,
			};
			var list = new JArray
			{
				new JObject { ["code"] = "global_properties", ["value"] = global.ToString(Formatting.None) },
				new JObject { ["code"] = "metro_properties", ["value"] = new JObject().ToString(Formatting.None) },
				new JObject { ["code"] = "bundle_properties", ["value"] = new JObject { ["bundle_config"] = new JObject() }.ToString(Formatting.None) },
			};
			return list.ToString(Formatting.None);
		}

		// Where the SmartFox server is: this machine, the stand-in's own port, the game's zone.
		string SfsConfig(string game)
		{
			if (state.Maintenance)
			{
				return "<maintenance/>";
			}
			return string.Format("<SmartFoxConfig><ip>127.0.0.1</ip><port>{0}</port><zone>{1}</zone></SmartFoxConfig>", sfsPort(), game);
		}

		static string Arg(Dictionary<string, string> args, string key)
		{
			string value;
			return args.TryGetValue(key, out value) ? value : null;
		}

		static string Error(string code, string message)
		{
			return new JObject { ["error"] = code, ["message"] = message }.ToString(Formatting.None);
		}

		// What TalsavikCredentials.Parse reads; the SmartFox login sends username and password (the token) back.
		string Credentials(Account a)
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
