/*
 * Drives the shared HTTPClient singleton against the test server. A maintenance request and an
 * unknown route run together, then a request to a closed loopback port. Connection-change events
 * are recorded from the start, so the last check shows that only the refused request raised one.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using Xunit;

namespace Game.Tests.Settings
{
	public class HttpClientTests
	{
		// As TalsavikConnection asks for the maintenance flag: data on success, the status as error otherwise;
		// only an unreachable server (no status line) counts as lost connection.
		[Fact]
		public void RequestsGiveDataOrErrorAndOnlyAnUnreachableServerDropsTheConnection()
		{
			using (var run = new GameRun())
			{
				lock (run.Server.State.Sync)
				{
					// Turned on so the maintenance value read back as true can only come from the
					// response, not from the false default.
					run.Server.State.Maintenance = true;
				}
				var http = PersistentSingleton<HTTPClient, ReuseGameObject>.Instance;
				var changes = new List<bool>();
				// Subscribed before any request so that every connection change is captured.
				http.OnConnectionChanged += connected => changes.Add(connected);
				HTTPClient.ResponseData ok = null, missing = null, refused = null;
				http.Get(string.Format("{0}/home/game/{1}/maintenance", run.Server.WebUrl, ProjectSettings.GetGameName()), r => ok = r, timeout: 5);
				http.Get(run.Server.WebUrl + "/no/such/route", r => missing = r, timeout: 5);
				// Both requests are in flight together, and frames advance until both callbacks
				// have filled their results.
				Assert.True(run.RunUntil(() => ok != null && missing != null));

				Assert.False(ok.HasError);
				Assert.True(ok.Data.FromJSONString().GetOrDefault("maintenance", false));
				Assert.True(missing.HasError);
				// A 404 still carries a status line, so the client stays connected.
				Assert.StartsWith("404", missing.Error);
				Assert.True(http.IsConnected);

				// Nothing answers here, so this request fails with no status line at all.
				http.Get("http://127.0.0.1:9/home", r => refused = r, timeout: 5);
				Assert.True(run.RunUntil(() => refused != null));
				Assert.True(refused.HasError);
				Assert.False(http.IsConnected);
				// A single false event: the earlier replies raised none because the client was
				// already connected.
				Assert.Equal(new[] { false }, changes);
			}
		}
	}
}
