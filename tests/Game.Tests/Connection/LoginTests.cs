using GameServer;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Connection
{
	public class LoginTests
	{
		[Fact]
		public void SavedTokenLogsInAndFillsThePlayer()
		{
			using (var run = new GameRun())
			{
				Account account;
				lock (run.Server.State.Sync)
				{
					account = run.Server.State.CreateAccount("Maria", "maria@test", "secret", "FEMALE", "dev1", false);
				}
				PlayerPrefs.SetString("talsavikToken", account.Token);
				run.Start();
				Assert.True(run.RunUntil(() => GameClient.Instance != null && GameClient.Instance.UserVariablesInitialized, 30));
			}
		}
	}
}
