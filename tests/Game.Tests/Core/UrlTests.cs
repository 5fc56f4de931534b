using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Xunit;

namespace Game.Tests.Core
{
	public class UrlTests
	{
		// As PopupMiniGameWebview builds the mini game's URL: the values are appended as given (its token carries the game's
		// own parameters), the game's public id added; a URL that has a query already (PopupCampaignWebview) is extended with '&'.
		[Fact]
		public void BuiltUrlsCarryArgumentsAsGivenAndThePublicKey()
		{
			var settings = ProjectSettings.GetInstance();
			string upid = settings.UnityProjectId;
			// The settings instance is shared by later tests: a known id lets publicKey be
			// checked, and finally restores the old one.
			settings.UnityProjectId = "upid-1";
			try
			{
				string url = "http://127.0.0.1:1/html5/minislots/index.html".BuildURL(new Dictionary<string, string>
				{
					{ "talsavikToken", "TOKEN&gameID=1&sound=true" },
				});
				var args = UriUtils.TryParseQueryArgs(UriUtils.TryParseUri(url), true);
				// The token's own '&' splits it into three arguments, which is how the game's
				// parameters reach it.
				Assert.Equal("TOKEN", args["talsavikToken"]);
				Assert.Equal("1", args["gameID"]);
				Assert.Equal("true", args["sound"]);
				Assert.Equal("upid-1", args["publicKey"]);

				// With false the expected URLs carry no publicKey; an existing query is extended
				// with '&', never a second '?'.
				Assert.Equal("http://cdn/page?_=z1&id=7", "http://cdn/page?_=z1".BuildURL(new Dictionary<string, string> { { "id", "7" } }, false));
				// A null dictionary leaves the URL as it was.
				Assert.Equal("http://cdn/page", "http://cdn/page".BuildURL(null, false));
			}
			finally
			{
				settings.UnityProjectId = upid;
			}
		}

		// As AssetBundleManager joins bundle URLs and paths: one slash between parts, empty parts (no prefix) skipped,
		// the scheme's and an absolute path's leading slashes kept.
		[Fact]
		public void CombinedUrlsAndPathsHaveSingleSlashes()
		{
			Assert.Equal("http://127.0.0.1:8080/unity/assetBundles/bingo/osx/lobby.unity3d",
				Utils.CombineURL("http://127.0.0.1:8080/", "unity", "/assetBundles/", "bingo", "osx", "", "lobby.unity3d"));
			Assert.Equal("/data/game/Assets/AssetBundles~", Utils.CombinePaths("/data/game/", "Assets", "AssetBundles~"));
			// A null part is skipped like an empty one, and a later part's leading slash is
			// dropped.
			Assert.Equal("Audio/common/click", Utils.CombinePaths("Audio/", null, "common", "/click"));
		}
	}
}
