// Stand-in for the game's servers: the Facebook, Google and AccountKit sign-in routes of the web API. A sign-in service's token names its
// user (the Facebook stand-in's access token, the Google id token that the host plays: a base64url JSON of the user's id and
// name before the first '.'); the route turns it into that user's account, created on the first sign-in, or links the user
// to the account of the TalsaVik token given, answering that account's credentials with a new token.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class SignIn
	{
		readonly State state;
		readonly WebApi web;

		// The accounts of the sign-in services' users, by "facebook/ID" and "google/ID".
		public readonly Dictionary<string, long> Users = new Dictionary<string, long>();

		public SignIn(State state, WebApi web)
		{
			this.state = state;
			this.web = web;
			web.Routes.Add(Route);
		}

		// GET /facebook/game/token/{token}/{expiry}/[?talsavikToken=..]; POST /api/google/login/token/{game}/{environment}/
		// with id_token [and talsavikToken]; GET /api/accountkit/login/{game}/{device}?code=..; null for other paths.
		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			if (seg.Length == 5 && seg[0] == "facebook" && seg[1] == "game" && seg[2] == "token")
			{
				return Tuple.Create(200, (object)Credentials("facebook", User(seg[3], "id"), args));
			}
			if (seg.Length == 6 && seg[0] == "api" && seg[1] == "google" && seg[2] == "login" && seg[3] == "token" && method == "POST")
			{
				return Tuple.Create(200, (object)Credentials("google", User(WebApi.Arg(args, "id_token"), "sub"), args));
			}
			if (seg.Length == 5 && seg[0] == "api" && seg[1] == "accountkit" && seg[2] == "login")
			{
				return Tuple.Create(200, (object)AccountKitLogin(args));
			}
			return null;
		}

		// AccountKit: the auth code (the host's AccountKit stand-in's, hex of "Email:address" or "Phone:cc-number") names what its user
		// confirmed; that e-mail's or phone's account, made on first use with the sign-up's username and gender.
		string AccountKitLogin(Dictionary<string, string> args)
		{
			string confirmed;
			try
			{
				confirmed = Encoding.UTF8.GetString(Convert.FromHexString(WebApi.Arg(args, "code") ?? string.Empty));
			}
			catch (FormatException)
			{
				return Error("invalid_code", "The AccountKit code is not valid");
			}
			bool phone = confirmed.StartsWith("Phone:");
			string value = confirmed.Substring(confirmed.IndexOf(':') + 1);
			if (value.Length == 0 || !phone && !confirmed.StartsWith("Email:"))
			{
				return Error("invalid_code", "The AccountKit code is not valid");
			}
			Account account = phone ? state.Accounts.FirstOrDefault(a => a.Phone == value) : state.FindByEmail(value);
			if (account == null)
			{
				account = state.CreateAccount(WebApi.Arg(args, "username"), phone ? null : value, null, WebApi.Arg(args, "gender"), WebApi.Arg(args, "idDevice"), false);
				account.Phone = phone ? value : null;
			}
			else
			{
				state.NewToken(account);
			}
			return web.Credentials(account);
		}

		// The user a token names: {id, name}, null when it names none.
		static string[] User(string token, string idKey)
		{
			try
			{
				string part = (token ?? string.Empty).Split('.')[0].Replace('-', '+').Replace('_', '/');
				var user = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(part.PadRight(part.Length + (4 - part.Length % 4) % 4, '='))));
				string id = (string)user[idKey];
				return string.IsNullOrEmpty(id) ? null : new[] { id, (string)user["name"] };
			}
			catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException)
			{
				return null;
			}
		}

		string Credentials(string service, string[] user, Dictionary<string, string> args)
		{
			if (user == null)
			{
				return Error("invalid_token", "The " + service + " token is not valid");
			}
			string key = service + "/" + user[0];
			long id;
			Account account = Users.TryGetValue(key, out id) ? state.FindById(id) : null;
			string talsavikToken = WebApi.Arg(args, "talsavikToken");
			if (!string.IsNullOrEmpty(talsavikToken))
			{
				Account current = state.FindByToken(talsavikToken);
				if (current == null || (account != null && account != current))
				{
					return current == null ? Error("invalid_token", "The token is not valid") : Error("account_linked", "This " + service + " user has another account");
				}
				account = current;
				Users[key] = account.Id;
				state.NewToken(account);
			}
			else if (account != null)
			{
				state.NewToken(account);
			}
			else
			{
				account = state.CreateAccount(user[1], null, null, null, null, false);
				Users[key] = account.Id;
			}
			var credentials = JObject.Parse(web.Credentials(account));
			credentials["authType"] = service;
			return credentials.ToString(Formatting.None);
		}

		static string Error(string code, string message)
		{
			return new JObject { ["error"] = code, ["message"] = message }.ToString(Formatting.None);
		}
	}
}
