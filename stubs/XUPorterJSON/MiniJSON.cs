// Stand-in for XUPorterJSON (the MiniJSON copy shipped with XUPorter): JSON to Hashtable/ArrayList and back, handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace XUPorterJSON
{
	public static class MiniJSON
	{
		// Objects as Hashtable, arrays as ArrayList, numbers as double; null when the text is not JSON.
		public static object jsonDecode(string json)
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

		public static string jsonEncode(object json)
		{
			return JsonConvert.SerializeObject(json);
		}

		static object Walk(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object:
					var table = new Hashtable();
					foreach (var p in (JObject)t)
					{
						table[p.Key] = Walk(p.Value);
					}
					return table;
				case JTokenType.Array:
					var list = new ArrayList();
					foreach (var item in (JArray)t)
					{
						list.Add(Walk(item));
					}
					return list;
				case JTokenType.Integer:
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

	public static class MiniJsonExtensions
	{
		public static Hashtable hashtableFromJson(this string json)
		{
			return MiniJSON.jsonDecode(json) as Hashtable;
		}

		public static ArrayList arrayListFromJson(this string json)
		{
			return MiniJSON.jsonDecode(json) as ArrayList;
		}

		public static string toJson(this Hashtable obj)
		{
			return MiniJSON.jsonEncode(obj);
		}
	}
}
