namespace TaldaRio.FacebookSDK.MiniJSON
{
	// The Facebook SDK's MiniJSON under the project's namespace: JSON to Dictionary<string, object>/List<object> and back.
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return global::MiniJSON.Json.Deserialize(json);
		}

		public static string Serialize(object obj)
		{
			return global::MiniJSON.Json.Serialize(obj);
		}
	}
}
