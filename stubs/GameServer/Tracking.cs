// Stand-in for the game's web API (tracking area): the identifiers a device holds with tracking services (appsflyer ...).
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public class Tracking
	{
		// (device id, kind) -> identifier, as posted to /api/device/{id}/identifier.
		public readonly Dictionary<Tuple<string, string>, string> Identifiers = new Dictionary<Tuple<string, string>, string>();

		public Tracking(WebApi web)
		{
			web.Routes.Add(Route);
		}

		Tuple<int, object> Route(string method, string[] seg, Dictionary<string, string> args)
		{
			if (seg.Length != 4 || seg[0] != "api" || seg[1] != "device" || seg[3] != "identifier" || method != "POST")
			{
				return null;
			}
			string kind, identifier;
			if (!args.TryGetValue("kind", out kind) || !args.TryGetValue("identifier", out identifier) || kind.Length == 0 || identifier.Length == 0)
			{
				return Tuple.Create(400, (object)new JObject { ["error"] = "missing_parameters" }.ToString());
			}
			Identifiers[Tuple.Create(seg[2], kind)] = identifier;
			return Tuple.Create(200, (object)new JObject { ["success"] = true }.ToString());
		}
	}
}
