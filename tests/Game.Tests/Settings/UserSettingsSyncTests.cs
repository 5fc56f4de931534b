/*
 * Checks the user-settings sync in both directions. Prefs seeded on the server account must be
 * adopted at login, and a local change must be pushed back after a pause and resume. ServerPrefs
 * reads the stored prefs under the server lock and returns null until any prefs exist.
 */
using GameServer;
using Newtonsoft.Json.Linq;
using TaldaRio.Settings;
using UnityEngine;
using Xunit;

namespace Game.Tests.Settings
{
	public class UserSettingsSyncTests
	{
		static JObject ServerPrefs(GameRun run, Account account)
		{
			lock (run.Server.State.Sync)
			{
				string doc;
				return account.Configs.TryGetValue(run.Server.State.GameId + "/" + run.Server.State.GameName + "/prefs", out doc) ? JObject.Parse(doc) : null;
			}
		}

		// The login's sync takes the server's newer settings; a setting changed afterwards is sent on resume, with a newer nounce.
		[Fact]
		public void LoginTakesTheServersNewerSettingsAndResumeSendsTheChangedOne()
		{
			using (var run = new GameRun())
			{
				Account account = Connection.LoginTests.SavedAccount(run);
				lock (run.Server.State.Sync)
				{
					// Seeded before Start, so the login sync finds nounce 5 and step 2 on the
					// server.
					account.Configs[run.Server.State.GameId + "/" + run.Server.State.GameName + "/prefs"] =
						"{\"metadata\":{\"nounce\":5},\"tutorial\":{\"step\":2,\"stepInGame\":1}}";
				}
				run.Start();
				Assert.True(run.RunUntil(() => TutorialUserSettings.Step == 2, 30));
				Assert.Equal(1, TutorialUserSettings.StepInGame);

				TutorialUserSettings.Step = 3;
				// The pause and resume pair triggers the save and upload of the changed setting.
				EngineLoop.Pause(true);
				EngineLoop.Pause(false);
				Assert.True(run.RunUntil(() => (int?)ServerPrefs(run, account)?["tutorial"]?["step"] == 3, 10));
				JObject sent = ServerPrefs(run, account);
				// The uploaded document uses the lower-cased key, and it still carries the
				// unchanged value 1.
				Assert.Equal(1, (int)sent["tutorial"]["stepingame"]);
				// A nounce above the seeded 5 marks the upload as newer than the server copy.
				Assert.True((int)sent["metadata"]["nounce"] > 5);
			}
		}
	}
}
