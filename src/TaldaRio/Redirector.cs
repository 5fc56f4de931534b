/*
 * Wraps Resources and SceneManager loading; the synchronous loads log a Core warning and return
 * null when the path is null or empty or nothing is found, while the asynchronous loads and scene
 * loading pass straight through.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	// The one door to Resources and scene loading: every resource path of the game goes through here.
	public static class Redirector
	{
		public static Object LoadResource(string path)
		{
			Object asset = string.IsNullOrEmpty(path) ? null : Resources.Load(path);
			if (asset == null)
			{
				PSLog.W(CommonLogCategories.Core, true)(PSLog.Format(CommonLogCategories.Core, "Resource not found: {0}", path));
			}
			return asset;
		}

		public static T LoadResource<T>(string path) where T : Object
		{
			T asset = string.IsNullOrEmpty(path) ? null : Resources.Load<T>(path);
			if (asset == null)
			{
				PSLog.W(CommonLogCategories.Core, true)(PSLog.Format(CommonLogCategories.Core, "Resource not found: {0} ({1})", path, typeof(T).Name));
			}
			return asset;
		}

		/// <summary>
		/// No path check or warning here: the caller inspects the request's asset when it finishes.
		/// </summary>
		public static ResourceRequest LoadResourceAsync(string path)
		{
			return Resources.LoadAsync(path);
		}

		public static ResourceRequest LoadResourceAsync<T>(string path) where T : Object
		{
			return Resources.LoadAsync<T>(path);
		}

		/// <summary>
		/// Does a full synchronous load just to test for the asset, without the warning
		/// LoadResource would log.
		/// </summary>
		public static bool Exists(string path)
		{
			return !string.IsNullOrEmpty(path) && Resources.Load(path) != null;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			return SceneManager.LoadSceneAsync(sceneName);
		}
	}
}
