using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Xunit;

namespace Game.Tests.Core
{
	public class UrlTests
	{
		// As TalsavikAuthentication builds its login URL: every value escaped so the server reads it back unchanged,
		// the game's public id added; a URL that has a query already (PopupCampaignWebview) is extended with '&'.
		[Fact]
		public void BuiltUrlsCarryEscapedArgumentsAndThePublicKey()
		{
			var settings = ProjectSettings.GetInstance();
			string upid = settings.UnityProjectId;
			settings.UnityProjectId = "upid-1";
			try
			{
				string url = "http://127.0.0.1:1/api/platform/login/bingo/pc".BuildURL(new Dictionary<string, string>
				{
					{ "email", "ana+bingo@mail.test" },
					{ "username", "Ana María" },
					{ "password", "p&q=1 %" },
				});
				var uri = UriUtils.TryParseUri(url);
				Assert.Equal("/api/platform/login/bingo/pc", uri.AbsolutePath);
				var args = UriUtils.TryParseQueryArgs(uri, true);
				Assert.Equal("ana+bingo@mail.test", args["email"]);
				Assert.Equal("Ana María", args["username"]);
				Assert.Equal("p&q=1 %", args["password"]);
				Assert.Equal("upid-1", args["publicKey"]);

				Assert.Equal("http://cdn/page?_=z1&id=7", "http://cdn/page?_=z1".BuildURL(new Dictionary<string, string> { { "id", "7" } }, false));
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
			Assert.Equal("Audio/common/click", Utils.CombinePaths("Audio/", null, "common", "/click"));
		}
	}
}
