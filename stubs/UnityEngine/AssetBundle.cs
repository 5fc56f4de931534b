// Stand-in for UnityEngine (Unity engine, run headless): asset bundles and the bundle cache.
// A bundle's bytes here are JSON: {"main":"name","assets":{"name":"resource/path", ...}}; each asset is read with Resources.Load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly Dictionary<string, string> assets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		string mainName;
		bool unloaded;

		// A bundle of the assets the bytes list; bytes it cannot read give an empty bundle.
		internal static AssetBundle FromBytes(byte[] bytes)
		{
			var bundle = new AssetBundle();
			try
			{
				var json = JObject.Parse(Encoding.UTF8.GetString(bytes ?? new byte[0]));
				if (json["assets"] is JObject list)
					foreach (var p in list.Properties())
						bundle.assets[p.Name] = (string)p.Value;
				bundle.mainName = (string)json["main"] ?? bundle.assets.Keys.FirstOrDefault();
			}
			catch (Newtonsoft.Json.JsonException e)
			{
				Debug.LogWarning("AssetBundle: unreadable bundle data (" + e.Message + ")");
			}
			return bundle;
		}

		public static AssetBundle LoadFromMemory(byte[] binary) => FromBytes(binary);

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest(() => FromBytes(binary));

		public Object mainAsset => mainName == null ? null : LoadAsset(mainName);

		public bool Contains(string name) => Key(name) != null;

		public string[] GetAllAssetNames() => assets.Keys.ToArray();

		public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

		public Object LoadAsset(string name, Type type)
		{
			var key = Key(name);
			if (unloaded || key == null)
				return null;
			if (!loaded.TryGetValue(key, out var asset) || !asset)
				loaded[key] = asset = Resources.Load(assets[key], type);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));

		public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).Cast<T>().ToArray();

		public Object[] LoadAllAssets(Type type) => assets.Keys.Select(k => LoadAsset(k, type)).Where(a => a != null).ToArray();

		// Unloads the bundle; with true the assets loaded from it are destroyed too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (var a in loaded.Values)
					if (a)
						Destroy(a);
			loaded.Clear();
			unloaded = true;
		}

		// A key by its name, or by its file name without folder and extension.
		string Key(string name)
		{
			if (name == null)
				return null;
			if (assets.ContainsKey(name))
				return name;
			string bare = System.IO.Path.GetFileNameWithoutExtension(name);
			return assets.Keys.FirstOrDefault(k => string.Equals(System.IO.Path.GetFileNameWithoutExtension(k), bare, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		AssetBundle bundle;

		public AssetBundle assetBundle => bundle;

		internal AssetBundleCreateRequest(Func<AssetBundle> load)
		{
			m_Work = () => bundle = load();
			Engine.s_PendingOps.Add(this);
		}
	}

	// Bundle versions downloaded in this run (LoadFromCacheOrDownload marks them).
	public static class Caching
	{
		static readonly HashSet<string> cached = new HashSet<string>();

		public static bool ready => true;

		public static bool IsVersionCached(string url, int version)
		{
			lock (cached)
				return cached.Contains(version + " " + url);
		}

		internal static void MarkCached(string url, int version)
		{
			lock (cached)
				cached.Add(version + " " + url);
		}

		public static bool ClearCache()
		{
			lock (cached)
				cached.Clear();
			return true;
		}
	}
}
