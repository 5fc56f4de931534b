/*
 * Checks GameClient's extension listener registry. Callbacks are keyed by a listener object and a
 * command name, and answers to RequestUserVariables reach them until UnregisterServerListener
 * removes that object. A server error goes to the "error" subscription instead of the command's
 * callback.
 */
using GameServer;
using Sfs2X.Entities.Data;
using TaldaRio;
using Xunit;

namespace Game.Tests.Connection
{
	public class ServerListenerTests
	{
		[Fact]
		public void AnswerIsHandedToItsSubscriberUntilItUnsubscribes()
		{
			using (var run = new GameRun())
			{
				Account account = LoginTests.LogIn(run);
				var client = GameClient.Instance;
				var listener = new object();
				ISFSObject got = null;
				client.SubscribeToServerExtension(listener, "lobby.userVariables", p => got = p);
				client.RequestUserVariables(account.Id);
				Assert.True(run.RunUntil(() => got != null));
				Assert.Equal(account.Id, got.GetLong("id"));
				Assert.Equal("Maria", got.GetUtfString("n"));

				got = null;
				client.UnregisterServerListener(listener);
				client.RequestUserVariables(account.Id);
				// A false result after two seconds of frames means no answer reached the removed
				// callback.
				Assert.False(run.RunUntil(() => got != null, 2));
			}
		}

		[Fact]
		public void ExtensionErrorGoesToErrorListenersNotToTheCommand()
		{
			using (var run = new GameRun())
			{
				LoginTests.LogIn(run);
				var client = GameClient.Instance;
				ISFSObject answer = null, error = null;
				client.SubscribeToServerExtension(this, "lobby.userVariables", p => answer = p);
				client.SubscribeToServerExtension(this, "error", p => error = p);
				// An id with no account on this fresh server.
				client.RequestUserVariables(424242);
				Assert.True(run.RunUntil(() => error != null));
				Assert.StartsWith("Unknown user", error.GetUtfString("message"));
				Assert.Null(answer);
			}
		}
	}
}
