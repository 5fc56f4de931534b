using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TaldaRio;
using UnityEngine;

// The engine stand-in is one per process: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// One run of the game as the host starts it: a fresh data folder, the server stand-in on free loopback
	// ports (the game pointed at it by its own host override), the engine loop on a scene.
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer.Server Server;
		public readonly string DataDir;

		public GameRun(bool withServer = true, string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			// Each run gets its own folder, so files saved by one test never reach the next.
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
			System.Reflection.Assembly.Load("Assembly-CSharp");
			EngineLoop.Reset();
			ResetSingletons();
			AccountKitAuthentication.Bridge = new AccountKitLogin();
			if (withServer)
			{
				// Port 0 lets the system pick a free port; the URL actually used is read back from
				// WebUrl.
				Server = new GameServer.Server(0, 0);
				Server.Start();
			}
			// With no server, the host points at a loopback port that nothing listens on.
			Prefs.Set(AdminGameMenu.GetPropKey("hosturl"), withServer ? Server.WebUrl : "http://127.0.0.1:9");
		}

		public GameRun Start(string scene = "StartupScene")
		{
			EngineLoop.Start(scene);
			return this;
		}

		// Runs frames until the condition holds (true) or the real-time limit passes (false).
		public bool RunUntil(Func<bool> done, float seconds = 20f)
		{
			var watch = Stopwatch.StartNew();
			// The condition is checked after each frame, so it sees that frame's results, and at
			// least one frame always runs.
			while (watch.Elapsed.TotalSeconds < seconds)
			{
				EngineLoop.Frame();
				if (done())
					return true;
				// Game time runs about three times faster than real time: the servers and sockets keep up.
				Thread.Sleep(10);
			}
			// Callers that only want frames to pass give a condition that is never true and ignore
			// this false.
			return false;
		}

		// A new run is a new process for the game: its singletons (persistent and plain) start over,
		// else those that the last run's quit shut down stay dead.
		static void ResetSingletons()
		{
			var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			foreach (var type in typeof(GameController).Assembly.GetTypes())
			{
				// The generic singleton base may be several levels up, so the whole base chain is
				// walked.
				for (var t = type.BaseType; t != null; t = t.BaseType)
				{
					// Only closed generic bases hold the statics to clear; open ones and plain
					// classes are passed over.
					if (!t.IsGenericType || t.ContainsGenericParameters)
						continue;
					var def = t.GetGenericTypeDefinition();
					if (def == typeof(PersistentSingleton<,>))
					{
						t.GetProperty("_instance", flags).SetValue(null, null);
						t.GetProperty("IsDead", flags).SetValue(null, false);
						t.GetProperty("IsReady", flags).SetValue(null, false);
					}
					else if (def == typeof(Singleton<,>))
						t.GetField("instance", flags).SetValue(null, null);
				}
			}
			PersistentSingletonStatics.Container = null;
			// The last run's event listeners (its settings manager would sync its stale settings again).
			((System.Collections.IDictionary)typeof(TaldaRio.Events.GlobalEventManager).GetField("listeners", flags).GetValue(null)).Clear();
			// The store's billing is set up once a process, at the first login.
			typeof(StoreController).GetProperty("IsInitialized", flags).SetValue(null, false);
			// A travel cut off by the last run's end, and the last run's settings manager blocking travels.
			foreach (var name in new[] { "interrupt", "OnPreTravelBlocked", "<IsTraveling>k__BackingField", "<IsPreparingScene>k__BackingField" })
			{
				var field = typeof(Traveler).GetField(name, flags);
				// Bool fields go back to false, and the others go back to null.
				field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
			}
			// The popups the last run left open (a stackable popup waits while any is visible).
			Popup.popusVisibleCount = 0;
			Popup.popusCount = 0;
			// And those it left loading (their coroutines ended with it).
			((System.Collections.IList)typeof(Node).GetField("_loadingPopups", flags).GetValue(null)).Clear();
			typeof(Node).GetField("numLoadingPopups", flags).SetValue(null, 0);
			// A retry dialog the last run left unanswered.
			typeof(ConnectionUI).GetProperty("IsReconnectPending").SetValue(null, false);
		}

		// Runs frames until a popup of type T that matches is shown, closing the other popups over it (welcome, tutorial,
		// campaigns) as the player would; null when none comes.
		public T WaitForPopup<T>(Func<T, bool> match = null, float seconds = 20f) where T : Popup
		{
			T found = null;
			RunUntil(() =>
			{
				foreach (var popup in UnityEngine.Object.FindObjectsOfType<Popup>())
					if (!(popup is T t && (match == null || match(t))) && !popup.IsClosing)
						popup.Close();
				// A popup on its way out is never returned.
				found = System.Linq.Enumerable.FirstOrDefault(UnityEngine.Object.FindObjectsOfType<T>(), p => !p.IsClosing && (match == null || match(p)));
				return found != null;
			}, seconds);
			return found;
		}

		public static T Find<T>() where T : UnityEngine.Object
		{
			return UnityEngine.Object.FindObjectOfType<T>();
		}

		public void Dispose()
		{
			// Quit runs the game's shutdown; the next run's ResetSingletons undoes what it leaves
			// behind.
			EngineLoop.Quit();
			EngineLoop.Reset();
			Server?.Stop();
		}
	}
}
