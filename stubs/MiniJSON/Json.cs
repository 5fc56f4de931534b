// Stand-in for MiniJSON (the global MiniJSON.Json helper that Unity plug-ins ship): JSON to Dictionary/List and back, handed on to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		// Objects as Dictionary<string, object>, arrays as List<object>, integers as long, other numbers as double; null when not JSON.
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
				{
					return Walk(JToken.ReadFrom(reader));
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			// Other objects are written by their public members here, not as MiniJSON's ToString()
			// string.
			return JsonConvert.SerializeObject(obj);
		}

		static object Walk(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in (JObject)t)
					{
						dict[p.Key] = Walk(p.Value);
					}
					return dict;
				case JTokenType.Array:
					var list = new List<object>();
					foreach (var item in (JArray)t)
					{
						list.Add(Walk(item));
					}
					return list;
				case JTokenType.Integer:
					return t.Value<long>();
				case JTokenType.Float:
					return t.Value<double>();
				case JTokenType.Boolean:
					return t.Value<bool>();
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return t.ToString();
			}
		}
	}
}
