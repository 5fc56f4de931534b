using TaldaRio;
using Xunit;

namespace Game.Tests.Settings
{
	public class LocalesTests
	{
		// The texts the game starts with (shipped file; the web API has no newer one): keys match without case,
		// arguments fill in, a missing key or missing argument shows as such instead of failing.
		[Fact]
		public void LookupFormatsFoundKeysAndMarksMissingOnes()
		{
			using (var run = new GameRun().Start())
			{
				Assert.True(run.RunUntil(() => GameController.Instance != null && Locales.Instance.HasKey("Generic.Accept")));
				var locales = Locales.Instance;

				// A leading space, other case and a trailing \r still find the key; 7 fills the
				// argument.
				Assert.Equal("Room 7", locales.Get(" GENERIC.room\r", 7));
				// Without the argument the placeholder shows as "??".
				Assert.Equal("Room ??", locales.Get("Generic.Room"));
				Assert.Equal("KEY_NOT_FOUND - No.Such.Key", locales.Get("No.Such.Key"));
				Assert.Equal("fallback", locales.GetDefault("No.Such.Key", "fallback"));
				string text;
				Assert.False(locales.TryGet("No.Such.Key", out text));
				// An unknown language code falls back to English.
				Assert.Equal("English", Locales.LocalizedLang("XX"));
			}
		}
	}
}
