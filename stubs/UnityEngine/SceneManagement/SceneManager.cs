// Stand-in for UnityEngine.SceneManagement (Unity engine, run headless): scenes read from views in Resources/Scenes/<name>.json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene
	{
		internal Scene(string name) { this.name = name; }
		public string name { get; }
		public bool IsValid() { return !string.IsNullOrEmpty(name); }
	}

	public static class SceneManager
	{
		static Scene s_Active = new Scene("");

		public static Scene GetActiveScene() { return s_Active; }

		// Applied at the end of the frame, as Unity does.
		public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return new AsyncOperation(() => LoadNow(sceneName, mode));
		}

		// Reads the scene (a view or an array of root views), drops the old scene's objects but DontDestroyOnLoad ones,
		// then wakes the new roots (Start follows on the next frame).
		internal static void LoadNow(string sceneName, LoadSceneMode mode)
		{
			string file = Path.Combine(Resources.RootPath, "Scenes", sceneName + ".json");
			if (!File.Exists(file))
			{
				Engine.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not in " + Path.GetDirectoryName(file));
				return;
			}
			JToken json = JToken.Parse(File.ReadAllText(file));
			if (mode == LoadSceneMode.Single)
			{
				Engine.DestroySceneObjects();
				s_Active = new Scene(sceneName);
				Time.LevelLoaded();
			}
			List<GameObject> roots = ViewLoader.BuildScene(json);
			foreach (GameObject root in roots) Engine.Refresh(root);
		}

		internal static void Reset() { s_Active = new Scene(""); }
	}
}
