// Stand-in for UnityEngine (Unity engine, run headless): Resources, reading views, settings assets and text assets from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		// src/Assets/Resources/ copied beside the program by the build; GAME_RESOURCES_DIR overrides it.
		public static string RootPath { get; set; } = Environment.GetEnvironmentVariable("GAME_RESOURCES_DIR") is string dir && dir.Length > 0
			? dir
			: Path.Combine(AppContext.BaseDirectory, "Resources");

		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly string[] TextExtensions = { ".txt", ".xml", ".bytes", ".json" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			string file = Path.Combine(RootPath, path);
			try
			{
				if (typeof(ScriptableObject).IsAssignableFrom(type))
					return File.Exists(file + ".json") && !type.IsAbstract ? Cached(path + "|" + type.FullName, () => LoadAsset(file + ".json", type, path)) : null;
				if (type == typeof(TextAsset))
					return LoadText(path, file);
				if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
				{
					GameObject view = LoadView(path);
					if (view != null)
						return type == typeof(Object) || type == typeof(GameObject) ? view : view.GetComponent(type);
					return type == typeof(Object) ? LoadText(path, file) : null;
				}
				// Any other concrete engine type, such as a texture or a clip, gets a blank
				// placeholder here even when no file lies at the path, as long as it has a
				// parameterless or all-int constructor; Unity returns null when nothing is found
				// at the path.
				if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
					return Cached(path + "|" + type.FullName, () => Placeholder(type, path));
			}
			catch (Exception e)
			{
				Engine.LogError("Resources.Load(" + path + "): " + e.Message);
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(() => Load(path, type)); }

		// Every loaded object of the type: the assets held, the scene's objects (inactive ones too) and the settings assets.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> found = Object.LoadedAssets(type);
			foreach (GameObject go in Engine.AllSceneObjects())
				found.AddRange(go.m_Components.Prepend<Object>(go).Where(type.IsInstanceOfType));
			found.AddRange(ScriptableObject.s_Live.Where(so => so && type.IsInstanceOfType(so)));
			return found.ToArray();
		}

		/// <summary>
		/// This finishes without unloading anything, unlike Unity, which frees the assets that
		/// nothing references any more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(() => { }); }

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var kv in s_Cache.Where(kv => kv.Value == (object)assetToUnload).ToList()) s_Cache.Remove(kv.Key);
		}

		internal static void ClearCache() { s_Cache.Clear(); }

		// A view as a prefab: an inactive template, not in the scene (Instantiate copies it into the scene).
		internal static GameObject LoadView(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			string file = Path.Combine(RootPath, path) + ".json";
			if (!File.Exists(file)) return null;
			return (GameObject)Cached(path + "|view", () => ViewLoader.BuildTemplate(JToken.Parse(File.ReadAllText(file))));
		}

		static Object Cached(string key, Func<Object> load)
		{
			if (s_Cache.TryGetValue(key, out Object o) && o) return o;
			o = load();
			if (o) s_Cache[key] = o;
			return o;
		}

		static Object LoadText(string path, string file)
		{
			foreach (string ext in TextExtensions)
				if (File.Exists(file + ext))
					return Cached(path + "|text", () => new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) });
			return null;
		}

		static Object LoadAsset(string file, Type type, string path)
		{
			ScriptableObject so = ScriptableObject.CreateRaw(type);
			so.name = Path.GetFileName(path);
			ViewLoader.Populate(so, File.ReadAllText(file));
			so.Activate();
			return so;
		}

		// Missing art: a blank asset of the asked type, named after the path.
		static Object Placeholder(Type type, string path)
		{
			Object o;
			if (type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				o = (Object)Activator.CreateInstance(type, true);
			else
			{
				var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length > 0 && c.GetParameters().All(p => p.ParameterType == typeof(int)));
				if (ctor == null) return null;
				o = (Object)ctor.Invoke(ctor.GetParameters().Select(p => (object)1).ToArray());
			}
			o.name = Path.GetFileName(path);
			return o;
		}
	}
}
