/*
 * Checks push handling on the client: each action type run when a notification is opened, the
 * inbox keeping received messages in order across a restart, and the toast queue holding back a
 * fourth toast. The first two tests run inside PlugInOnAndroid, which makes Program play a device
 * and clears the AndroidJavaObject answers afterwards. Ready logs in and waits until the push
 * service is active and its endpoint exists on the server. Payload builds the JSON string that the
 * plug-in callbacks receive.
 */
using System;
using System.Linq;
using PriroVio;
using TaldaRio;
using UnityEngine;
using Xunit;

namespace Game.Tests.Push
{
	public class PushTests
	{
		// The test plays the Android plug-in as the host does.
		static void PlugInOnAndroid(Action body)
		{
			Program.PlayDevice();
			try
			{
				body();
			}
			finally
			{
				// Runs in finally, so the recorded answers are cleared even when the body's
				// asserts fail.
				AndroidJavaObject.Answers.Clear();
			}
		}

		// Logged in, the device registered and its endpoint made on the server (CreateEndPoint at login).
		static PushController Ready(GameRun run)
		{
			Connection.LoginTests.LogIn(run);
			PushController push = PSPluginController.Instance.PushController;
			Assert.True(run.RunUntil(() => push.IsServiceActive, 20));
			lock (run.Server.State.Sync)
			{
				// The server endpoint stored under "token-1234" must carry the client's ARN as its
				// first item.
				Assert.Equal(push.ARN, run.Server.Push.Endpoints["token-1234"].Item1);
			}
			return push;
		}

		static string Payload(string id, PushMessage.PushActionType action, string data)
		{
			// Fields come from id: for "msg" this gives uuid "u-msg", title "Title msg" and body
			// "Body msg"; action is the enum's int value, and data goes in as a JSON string.
			return Newtonsoft.Json.JsonConvert.SerializeObject(new { idPush = id, uuid = "u-" + id, action = (int)action, title = "Title " + id, body = "Body " + id, data });
		}

		static T Popup<T>(GameRun run) where T : UnityEngine.Object
		{
			// Waits for an object of type T, then finds it again to return it.
			Assert.True(run.RunUntil(() => GameRun.Find<T>() != null, 10));
			return GameRun.Find<T>();
		}

		// Each kind of push, opened from the notification (the plug-in's processed callback), runs its action.
		[Fact]
		public void EachPushActionRunsItsAction()
		{
			PlugInOnAndroid(() =>
			{
				using (var run = new GameRun())
				{
					Ready(run);
					PSPluginController plugin = PSPluginController.Instance;
					// The server action targets the test web server's push action path, where
					// posted actions are recorded.
					string action = run.Server.WebUrl + "/api/mailing/pushNotification/action";

					plugin.OnPushMessageProcessed(Payload("link", PushMessage.PushActionType.Openlink, "{\"url\":\"https://example.org/news\"}"));
					// Open link and open app store are both seen through
					// Application.lastOpenedURL; the store URL must end with the app id.
					Assert.True(run.RunUntil(() => Application.lastOpenedURL == "https://example.org/news", 10));
					plugin.OnPushMessageProcessed(Payload("app", PushMessage.PushActionType.OpenAppStore, "{\"id\":\"com.other.game\"}"));
					Assert.True(run.RunUntil(() => Application.lastOpenedURL?.EndsWith("id=com.other.game") == true, 10));

					plugin.OnPushMessageProcessed(Payload("srv", PushMessage.PushActionType.ServerAction, "{\"url\":\"" + action + "\",\"payload\":{\"bonus\":7}}"));
					// Actions is read under the Sync lock inside the wait as well.
					Assert.True(run.RunUntil(() => { lock (run.Server.State.Sync) return run.Server.Push.Actions.Count == 1; }, 10));
					lock (run.Server.State.Sync)
					{
						Assert.Equal("u-srv", run.Server.Push.Actions[0]["uuid"]);
						Assert.Contains("\"bonus\"", run.Server.Push.Actions[0]["payload"]);
					}

					plugin.OnPushMessageProcessed(Payload("msg", PushMessage.PushActionType.Message, "{}"));
					PopupSystem popup = Popup<PopupSystem>(run);
					// A Message push shows its body in a system popup; closing it means the
					// PlayMatch popup found next is a new one.
					Assert.Equal("Body msg", popup.GetChildLabel("LabelText").text);
					popup.Close();
					Assert.True(run.RunUntil(() => GameRun.Find<PopupSystem>() == null, 10));

					string match = null;
					// Keeps the psMatch value the client sends with room.match, so the test can
					// compare it.
					run.Server.Sfs.On("room.match", (s, p, r) => match = p.GetUtfString("psMatch"));
					plugin.OnPushMessageProcessed(Payload("match", PushMessage.PushActionType.PlayMatch, "{\"psMatch\":\"m-42\"}"));
					// The popup's ButtonBuy is the accept.
					Button accept = Popup<PopupSystem>(run).GetChildButton("ButtonBuy");
					accept.OnTouched(accept);
					Assert.True(run.RunUntil(() => match == "m-42", 10));

					plugin.OnPushMessageProcessed(Payload("play", PushMessage.PushActionType.PlayNow, "{}"));
					Assert.True(run.RunUntil(() => GameController.Instance.CurrentScene is BingoGameScene, 30));
				}
			});
		}

		// Pushes that arrive while playing show a toast and stay in the inbox, in the same order after a restart.
		[Fact]
		public void InboxKeepsItsMessagesInOrderAcrossARestart()
		{
			PlugInOnAndroid(() =>
			{
				string dataDir;
				string[] ids;
				using (var run = new GameRun())
				{
					dataDir = run.DataDir;
					Ready(run);
					InboxController inbox = PSPluginController.Instance.InboxController;
					foreach (string id in new[] { "a", "b", "c", "d" })
					{
						// OnPushMessage is the received callback rather than the processed one, so
						// the message goes to the inbox and a toast instead of running its action.
						PSPluginController.Instance.OnPushMessage(Payload(id, PushMessage.PushActionType.Openlink, "{\"url\":\"https://example.org/" + id + "\"}"));
						// After each push the count must be its position plus one: 1 after "a", 4
						// after "d".
						Assert.True(run.RunUntil(() => inbox.Count == 1 + Array.IndexOf(new[] { "a", "b", "c", "d" }, id), 10));
					}
					// A toast counts as shown once its parent's name starts with ToastPosition.
					Assert.True(run.RunUntil(() => UnityEngine.Object.FindObjectsOfType<WidgetToast>().Any(t => (t.Data as MessageToastData)?.Title == "Title a" && t.transform.parent.name.StartsWith("ToastPosition")), 10));
					ids = inbox.MessageList.Select(m => m.MessageData.GetId()).ToArray();
					Assert.Equal(new[] { "a", "b", "c", "d" }, ids);
					// The inbox saves a while after a change.
					Assert.True(run.RunUntil(() => System.IO.File.Exists(System.IO.Path.Combine(dataDir, "inbox.json")), 10));
				}
				// The second run gets the first run's data directory, where inbox.json was
				// written.
				using (var run = new GameRun(true, dataDir))
				{
					Connection.LoginTests.LogIn(run);
					Assert.Equal(ids, PSPluginController.Instance.InboxController.MessageList.Select(m => m.MessageData.GetId()).ToArray());
				}
			});
		}

		// At most three toasts show; a fourth waits until the first one closes.
		[Fact]
		public void FourthToastWaitsForTheFirstToClose()
		{
			using (var run = new GameRun())
			{
				Connection.LoginTests.LogIn(run);
				foreach (string title in new[] { "1", "2", "3", "4" })
				{
					// Four info toasts are fired at once; only three get a position.
					ToastManager.FireInfoToast(title, "text " + title);
				}
				Func<string, bool> shown = title => UnityEngine.Object.FindObjectsOfType<WidgetToast>()
					.Any(t => (t.Data as MessageToastData)?.Title == title && t.transform.parent.name.StartsWith("ToastPosition"));
				Assert.True(run.RunUntil(() => shown("1") && shown("2") && shown("3"), 10));
				// The fourth is queued, not shown, while three are up.
				Assert.False(shown("4"));
				// Once the first closes on its own, the fourth takes a position.
				Assert.True(run.RunUntil(() => !shown("1") && shown("4"), 10));
			}
		}
	}
}
