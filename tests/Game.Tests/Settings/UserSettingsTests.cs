using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Events;
using TaldaRio.Settings;
using Xunit;

namespace Game.Tests.Settings
{
	public class UserSettingsTests
	{
		static bool ManagerUp()
		{
			return GameClient.Instance != null && GameClient.Instance.UserSettingsManager != null;
		}

		// The tutorial saves its step as PopupLobbyTutorial does (GameClient.SaveUserSettings); the next start reads it back.
		[Fact]
		public void SavedSettingsComeBackAfterARestart()
		{
			string dataDir;
			using (var run = new GameRun().Start())
			{
				dataDir = run.DataDir;
				Assert.True(run.RunUntil(ManagerUp));
				TutorialUserSettings.Step = 3;
				TutorialUserSettings.StepInGame = 2;
				bool? finished = null;
				// Waits for the callback before the run is disposed; its result is not asserted.
				GameClient.SaveUserSettings(ok => finished = ok);
				Assert.True(run.RunUntil(() => finished != null));
			}
			using (var run = new GameRun(dataDir: dataDir).Start())
			{
				Assert.True(run.RunUntil(ManagerUp));
				Assert.Equal(3, TutorialUserSettings.Step);
				Assert.Equal(2, TutorialUserSettings.StepInGame);
			}
		}

		// A changed setting is announced on a later frame to the listeners of its event and of any settings change;
		// a listener added twice hears it once, a removed one not at all, a one-shot one only the first time.
		[Fact]
		public void ChangesReachTheirListenersOnALaterFrame()
		{
			using (var run = new GameRun().Start())
			{
				Assert.True(run.RunUntil(ManagerUp));
				var steps = new List<int>();
				var groups = new List<string>();
				int removedCalls = 0;
				Action<TutorialUserSettingsChangedEvent> onStep = e => steps.Add(TutorialUserSettings.Step);
				Action<TutorialUserSettingsChangedEvent> onRemoved = e => removedCalls++;
				GlobalEventManager.AddListener(onStep);
				// Added twice to check that it is heard only once.
				GlobalEventManager.AddListener(onStep);
				GlobalEventManager.AddListener(onRemoved);
				// Removed straight after adding, so it must never be called.
				GlobalEventManager.RemoveListener(onRemoved);
				// One-shot: it hears only the change to 5, hence the single "tutorial".
				GlobalEventManager.AddListenerOnce<GlobalSettingsChangedEvent>(e => groups.Add(e.Name));
				try
				{
					TutorialUserSettings.Step = 5;
					// Nothing is delivered in the frame of the change itself.
					Assert.Empty(steps);
					Assert.True(run.RunUntil(() => steps.Count > 0));
					TutorialUserSettings.Step = 6;
					Assert.True(run.RunUntil(() => steps.Count > 1));
					// Another 0.2 seconds so a duplicate delivery would show before the counts are
					// checked.
					run.RunUntil(() => false, 0.2f);
				}
				finally
				{
					// Removed even on failure so this static listener does not outlive the test.
					GlobalEventManager.RemoveListener(onStep);
				}
				Assert.Equal(new[] { 5, 6 }, steps);
				Assert.Equal(new[] { "tutorial" }, groups);
				Assert.Equal(0, removedCalls);
			}
		}
	}
}
