// Stand-in for the game's web API (push area): the device endpoint registration, the target of push server actions, push callbacks.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class Push
	{
		// Device token -> endpoint (arn, user) registered by createEndPoint.
		public readonly Dictionary<string, Tuple<string, long>> Endpoints = new Dictionary<string, Tuple<string, long>>();
		// The form fields of each server action posted, and the query of each push callback.
		public readonly List<Dictionary<string, string>> Actions = new List<Dictionary<string, string>>();
		public readonly List<Dictionary<string, string>> Callbacks = new List<Dictionary<string, string>>();

		public Push(WebApi web)
		{
			web.Routes.Add(Route);
		}

		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			if (seg.Length == 4 && seg[0] == "api" && seg[1] == "amazonSNS" && seg[2] == "createEndPoint")
			{
				return Answer(CreateEndPoint(seg[3], args));
			}
			if (seg.Length == 4 && seg[0] == "api" && seg[1] == "mailing" && seg[2] == "pushNotification")
			{
				if (seg[3] == "action" && method == "POST")
				{
					Actions.Add(args);
					return Answer(new JObject { ["success"] = true });
				}
				if (seg[3] == "callback")
				{
					Callbacks.Add(args);
					return Answer(new JObject { ["success"] = true });
				}
			}
			return null;
		}

		// PushController.CreateEndPoint reads success, endPointArn and uid (or reason).
		JObject CreateEndPoint(string idVideoGame, Dictionary<string, string> args)
		{
			string token;
			if (!args.TryGetValue("deviceToken", out token) || token.Length == 0)
			{
				return new JObject { ["success"] = false, ["reason"] = "deviceToken missing" };
			}
			string user;
			long idUser = args.TryGetValue("idUser", out user) ? long.Parse(user) : 0;
			string arn = "arn:sns:" + idVideoGame + ":" + (args.TryGetValue("environment", out string env) ? env : "") + ":" + token;
			Endpoints[token] = Tuple.Create(arn, idUser);
			return new JObject { ["success"] = "true", ["endPointArn"] = arn, ["uid"] = idUser };
		}

		static Tuple<int, object> Answer(JObject json)
		{
			return Tuple.Create(200, (object)json.ToString(Newtonsoft.Json.Formatting.None));
		}
	}
}
