// Stand-in for UnityEngine (Unity engine, run headless): the player loop, driven by the host or the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static float FrameStep = 1f / 30f;
		static bool s_Quit;

		// Loads the first scene at once (its objects awake now, start on the first frame).
		public static void Start(string firstScene)
		{
			s_Quit = false;
			SceneManager.LoadNow(firstScene, LoadSceneMode.Single);
		}

		public static void Frame()
		{
			if (s_Quit) return;
			Time.Advance(FrameStep);
			Input.BeginFrame();
			Engine.RunStarts();
			Engine.RunMessage("FixedUpdate");
			Physics2D.Step(FrameStep);
			Coroutines.ResumeFixed();
			Engine.RunMessage("Update");
			Coroutines.Resume(false);
			Invokes.Run();
			Engine.RunStarts();
			Engine.RunMessage("LateUpdate");
			Coroutines.Resume(true);
			Engine.RunDestroys();
			Engine.RunPendingOps();
		}

		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
			for (int i = 0; i < frames && !s_Quit; i++) Frame();
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in Engine.s_Behaviours.ToArray())
				if (mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Engine.Call(mb, "OnApplicationPause", paused);
		}

		public static void Quit()
		{
			if (s_Quit) return;
			foreach (MonoBehaviour mb in Engine.s_Behaviours.ToArray())
				if (mb.m_Awoken && mb.m_GameObject.activeInHierarchy) Engine.Call(mb, "OnApplicationQuit");
			s_Quit = true;
		}

		public static IEnumerable<GameObject> RootObjects => Engine.SceneRoots();

		public static void Reset()
		{
			Engine.Reset();
			SceneManager.Reset();
			Resources.ClearCache();
			Time.Reset();
			// A restart reads the data folder and PlayerPrefs file again.
			Application.persistentDir = null;
			PlayerPrefs.values = null;
			s_Quit = false;
		}
	}
}
