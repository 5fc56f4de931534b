using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;
using XUPorterJSON;
using Xunit;

namespace Game.Tests.Core
{
	public class JsonTests
	{
		enum Mode { Classic, Speed }

		// Web API answers as the game reads them: numbers long/double, typed getters converting or falling back,
		// text that is no JSON object read as null.
		[Fact]
		public void ParsedAnswersGiveTypedValuesOrTheDefault()
		{
			// 12345678901 is beyond the int range, so it must come back as a long.
			var answer = "{\"maintenance\":true,\"coins\":12345678901,\"ratio\":0.25,\"level\":\"7\",\"mode\":\"speed\",\"ids\":[1,2],\"user\":{\"nick\":\"Ana\"}}".FromJSONString();

			Assert.Equal(12345678901L, answer["coins"]);
			Assert.Equal(0.25, answer["ratio"]);
			Assert.True(answer.GetOrDefault("maintenance", false));
			// The string "7" is converted to an int.
			Assert.Equal(7, answer.GetInt("level"));
			Assert.Equal(Mode.Speed, answer.GetEnum("mode", Mode.Classic));
			Assert.Equal(new[] { 1, 2 }, answer.GetList<int>("ids", null));
			Assert.Equal("Ana", answer.GetHash("user").GetString("nick"));
			// "user" holds an object, so GetInt falls back to the given -1.
			Assert.Equal(-1, answer.GetInt("user", -1));
			Assert.Equal(Mode.Classic, answer.GetEnum("missing", Mode.Classic));
			Assert.Null("not json".FromJSONString());
			// Valid JSON that is not an object also reads as null.
			Assert.Null("[1,2]".FromJSONString());
			// Writing out and reading back keeps the long value.
			Assert.Equal(answer["coins"], answer.ToJSONString().FromJSONString()["coins"]);
		}

		// As GameController applies a global properties patch: nested objects merge, null removes, the rest replaces.
		[Fact]
		public void PropertiesPatchMergesNestedObjectsAndRemovesNulls()
		{
			// hashtableFromJson reads every number as a double, hence 1.0 and not 1.
			var properties = "{\"game\":{\"conf\":{\"a\":1,\"b\":2},\"review_version\":3},\"idle_ad_timer\":60,\"old\":true}".hashtableFromJson();
			JsonUtils.Patch(properties, "{\"game\":{\"conf\":{\"b\":5,\"c\":6}},\"idle_ad_timer\":30,\"old\":null}".hashtableFromJson());

			var conf = properties.GetHash("game").GetHash("conf");
			// "a" was absent from the patch, so the nested merge keeps it.
			Assert.Equal(1.0, conf["a"]);
			Assert.Equal(5.0, conf["b"]);
			Assert.Equal(6.0, conf["c"]);
			Assert.Equal(3.0, properties.GetHash("game")["review_version"]);
			Assert.Equal(30.0, properties["idle_ad_timer"]);
			Assert.False(properties.ContainsKey("old"));
		}
	}
}
