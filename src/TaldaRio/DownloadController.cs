/*
 * Fetches files by URL through three layers: a memory cache of decoded objects for the *Mem cache
 * types, a disk cache under the persistent data path where each file has a sidecar ".meta" file
 * stating its validity, and a queue of WWW downloads run as coroutines. Enqueue checks memory,
 * then disk, and only then joins or creates a Request keyed by the resolved URL, so concurrent
 * callers of one URL share a single download. StartPending limits how many fetches run, and Fetch
 * writes the disk cache, runs every waiting callback and starts the next request. Initialize loads
 * the server cache version that disk validity depends on, so it should run before downloads start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace TaldaRio
{
	// Downloads remote files (images) with a disk cache and, for the *Mem cache types, a memory cache of the decoded object.
	public class DownloadController : MonoBehaviour
	{
		public enum CacheType
		{
			VersionMem,             // valid while the cache version is the same
			Version,
			ApplicationLifeTime,    // valid until the application restarts
			ApplicationLifeTimeMem,
			ExpireTime,             // valid for cacheValue seconds (default 3600)
			ExpireTimeMem,
		}

		public enum FileType
		{
			texture,
		}

		public const string CACHE_FOLDER = "DownloadCache";
		public const int DEFAULT_EXPIRE_SECONDS = 3600;

		// Version of the client-side cache layout; CacheServerVersion comes from the global properties.
		public static int CacheVersion = 1;

		/// <summary>
		/// New for each process, so ApplicationLifeTime disk files written in an earlier run fail
		/// IsMetaValid and are deleted by the next full purge.
		/// </summary>
		private static readonly string sessionId = Guid.NewGuid().ToString("N");

		/// <summary>
		/// These three values are floored at 1 where they are used, so zero or a negative value
		/// still allows one download, a purge every second, or one memory entry.
		/// </summary>
		public int MaxActiveDownloads { get; set; } = 4;
		public int PurgeRate { get; set; } = 60;
		public int MemCacheSize { get; set; } = 64;
		public int CacheServerVersion { get; private set; }

		private class MemEntry
		{
			public object Value;
			public CacheType Type;
			public DateTime Expires;
			public DateTime LastUse;
		}

		private class Request
		{
			public string Url;
			public FileType FileType;
			public CacheType CacheType;
			/// <summary>
			/// For the Expire types this is the lifetime in seconds; a value Convert.ToInt32
			/// rejects falls back to DEFAULT_EXPIRE_SECONDS.
			/// </summary>
			public object CacheValue;
			/// <summary>
			/// Every caller that joined this request; each one gets the same result, and each
			/// returned object is offered to the memory cache.
			/// </summary>
			public List<Func<bool, object, object>> Callbacks = new List<Func<bool, object, object>>();
		}

		private readonly Dictionary<string, MemEntry> memCache = new Dictionary<string, MemEntry>();
		private readonly List<Request> pending = new List<Request>();
		private readonly Dictionary<string, Request> active = new Dictionary<string, Request>();
		private float nextPurge;

		public void Initialize(string sceneName)
		{
			// Read before the purge below, because VersionKey compares the disk metas against it.
			CacheServerVersion = GameController.GetGlobalInt("game.cache.version", 0);
			PSLog.L(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, "DownloadController ready on {0}: cache version {1}.{2}", sceneName, CacheVersion, CacheServerVersion));
			Purge(true);
		}

		public void DownloadImage(string url, CacheType cacheType, object cacheValue, Action<bool, Texture2D> onFinished, bool highPriority = false)
		{
			Enqueue(url, FileType.texture, cacheType, cacheValue, (success, data) =>
			{
				// Data is either the downloaded bytes or the texture that this lambda returned
				// earlier and the memory cache kept.
				Texture2D texture = success ? Utils.LoadOrCastTexture(data, url) : null;
				if (onFinished != null)
				{
					// A download that succeeds but yields no texture is reported as a failure.
					onFinished(texture != null, texture);
				}
				return texture;
			}, highPriority);
		}

		// callback(success, data): data is the file's bytes, or the object a previous callback returned (memory cache);
		// the callback returns the decoded object to keep in memory.
		public void Download(string url, FileType fileType, CacheType cacheType, object cacheValue, Func<bool, object, object> callback)
		{
			Enqueue(url, fileType, cacheType, cacheValue, callback, false);
		}

		private void Enqueue(string url, FileType fileType, CacheType cacheType, object cacheValue, Func<bool, object, object> callback, bool highPriority)
		{
			if (string.IsNullOrEmpty(url))
			{
				callback(false, null);
				return;
			}
			// The resolved URL is the key for the memory cache, the active and pending sets, and
			// the disk file name.
			url = ResolveUrl(url);

			MemEntry mem;
			// Only *Mem types consult memory, and VersionMem and ApplicationLifeTimeMem entries
			// never expire here; they leave only through LRU trimming.
			if (IsMem(cacheType) && memCache.TryGetValue(url, out mem) && mem.Value != null && IsValid(mem.Type, mem.Expires))
			{
				mem.LastUse = DateTime.UtcNow;
				callback(true, mem.Value);
				return;
			}

			byte[] cached = ReadDisk(url);
			if (cached != null)
			{
				// A disk hit calls back synchronously, and the callback's return value becomes the
				// memory entry for *Mem types.
				Remember(url, cacheType, cacheValue, callback(true, cached));
				return;
			}

			Request request;
			if (!active.TryGetValue(url, out request))
			{
				// Joining an existing request keeps that request's cache type, cache value and
				// queue position; only a new request honours highPriority.
				request = pending.Find(r => r.Url == url);
			}
			if (request == null)
			{
				request = new Request { Url = url, FileType = fileType, CacheType = cacheType, CacheValue = cacheValue };
				if (highPriority)
				{
					pending.Insert(0, request);
				}
				else
				{
					pending.Add(request);
				}
			}
			request.Callbacks.Add(callback);
			StartPending();
		}

		private void StartPending()
		{
			// With MaxActiveDownloads 4 and six requests pending, four fetches start and two wait
			// until a finishing Fetch calls this again.
			while (pending.Count > 0 && active.Count < Math.Max(1, MaxActiveDownloads))
			{
				Request request = pending[0];
				pending.RemoveAt(0);
				active[request.Url] = request;
				StartCoroutine(Fetch(request));
			}
		}

		private IEnumerator Fetch(Request request)
		{
			var www = new WWW(request.Url);
			// Past this deadline the loop stops and the request is treated as a timeout.
			DateTime deadline = DateTime.UtcNow.AddSeconds(GameController.PS_WWW_TIMEOUT);
			while (!www.isDone && DateTime.UtcNow < deadline)
			{
				yield return null;
			}

			// An empty body counts as a failure, so it is neither cached nor remembered.
			bool success = www.isDone && string.IsNullOrEmpty(www.error) && www.bytes != null && www.bytes.Length > 0;
			byte[] data = success ? www.bytes : null;
			if (!success)
			{
				PSLog.W(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, "Download failed {0}: {1}", request.Url, www.isDone ? www.error : "timeout"));
			}
			// An unfinished WWW is disposed; only a completed, successful download is written to
			// disk.
			if (!www.isDone)
			{
				www.Dispose();
			}
			else if (success)
			{
				WriteDisk(request.Url, request.CacheType, request.CacheValue, data);
			}

			// Removed before the callbacks run, so a callback that enqueues the same URL creates a
			// new request instead of adding to the Callbacks list being iterated.
			active.Remove(request.Url);
			foreach (var callback in request.Callbacks)
			{
				object decoded = callback(success, data);
				if (success)
				{
					Remember(request.Url, request.CacheType, request.CacheValue, decoded);
				}
			}
			StartPending();
		}

		private void Update()
		{
			if (Time.realtimeSinceStartup >= nextPurge)
			{
				// nextPurge starts at 0, so the first Update runs a memory purge at once; the disk
				// is purged only from Initialize.
				nextPurge = Time.realtimeSinceStartup + Math.Max(1, PurgeRate);
				Purge(false);
			}
		}

		#region Cache

		private static bool IsMem(CacheType type)
		{
			return type == CacheType.VersionMem || type == CacheType.ApplicationLifeTimeMem || type == CacheType.ExpireTimeMem;
		}

		private static bool IsExpiring(CacheType type)
		{
			return type == CacheType.ExpireTime || type == CacheType.ExpireTimeMem;
		}

		private static bool IsValid(CacheType type, DateTime expires)
		{
			return !IsExpiring(type) || DateTime.UtcNow < expires;
		}

		private static DateTime ExpiresAt(object cacheValue)
		{
			int seconds = DEFAULT_EXPIRE_SECONDS;
			if (cacheValue != null)
			{
				try { seconds = Convert.ToInt32(cacheValue); } catch (Exception) { }
			}
			return DateTime.UtcNow.AddSeconds(seconds);
		}

		private void Remember(string url, CacheType type, object cacheValue, object value)
		{
			if (!IsMem(type) || value == null)
			{
				return;
			}
			// Replaces any earlier entry for the URL; Expires is only checked for the Expire
			// types.
			memCache[url] = new MemEntry { Value = value, Type = type, Expires = ExpiresAt(cacheValue), LastUse = DateTime.UtcNow };
			TrimMemCache();
		}

		private void TrimMemCache()
		{
			// Evicts the entry with the oldest LastUse until the count fits; with MemCacheSize 64,
			// a 65th entry removes exactly one.
			while (memCache.Count > Math.Max(1, MemCacheSize))
			{
				string oldest = null;
				foreach (var pair in memCache)
				{
					if (oldest == null || pair.Value.LastUse < memCache[oldest].LastUse)
					{
						oldest = pair.Key;
					}
				}
				memCache.Remove(oldest);
			}
		}

		// Drops expired memory entries; on a full purge also the disk files that are no longer valid.
		private void Purge(bool disk)
		{
			var expired = new List<string>();
			foreach (var pair in memCache)
			{
				if (!IsValid(pair.Value.Type, pair.Value.Expires))
				{
					expired.Add(pair.Key);
				}
			}
			expired.ForEach(k => memCache.Remove(k));

			if (disk && Directory.Exists(CacheFolder))
			{
				foreach (string meta in Directory.GetFiles(CacheFolder, "*.meta"))
				{
					if (!IsMetaValid(File.ReadAllText(meta)))
					{
						File.Delete(meta);
						// Strips the suffix to reach the data file beside the meta, e.g.
						// "<hash>.meta" becomes "<hash>".
						string file = meta.Substring(0, meta.Length - ".meta".Length);
						if (File.Exists(file))
						{
							File.Delete(file);
						}
					}
				}
			}
		}

		private static string CacheFolder
		{
			get { return Path.Combine(Application.persistentDataPath, CACHE_FOLDER); }
		}

		private static string CachePath(string url)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(url));
				// The file name is the lowercase hex MD5 of the resolved URL, so the same URL
				// always maps to the same 32-character name.
				return Path.Combine(CacheFolder, BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant());
			}
		}

		// Meta line: "version|<n>", "session|<id>" or "expire|<unix seconds>"
		private string MetaFor(CacheType type, object cacheValue)
		{
			switch (type)
			{
				case CacheType.Version:
				case CacheType.VersionMem:
					// With CacheVersion 1 and CacheServerVersion 7 this writes "version|1.7"; a
					// change in either number invalidates the file.
					return "version|" + VersionKey();
				case CacheType.ApplicationLifeTime:
				case CacheType.ApplicationLifeTimeMem:
					return "session|" + sessionId;
				default:
					// For a cacheValue of 600 this stores the Unix time 600 seconds from now.
					return "expire|" + new DateTimeOffset(ExpiresAt(cacheValue)).ToUnixTimeSeconds();
			}
		}

		private string VersionKey()
		{
			return string.Format("{0}.{1}", CacheVersion, CacheServerVersion);
		}

		private bool IsMetaValid(string meta)
		{
			// Trim drops surrounding whitespace such as a trailing newline; any text that does not
			// split into exactly two parts is invalid.
			string[] parts = meta.Trim().Split('|');
			if (parts.Length != 2)
			{
				return false;
			}
			switch (parts[0])
			{
				case "version": return parts[1] == VersionKey();
				case "session": return parts[1] == sessionId;
				case "expire":
					long until;
					return long.TryParse(parts[1], out until) && DateTimeOffset.UtcNow.ToUnixTimeSeconds() < until;
				default: return false;
			}
		}

		private byte[] ReadDisk(string url)
		{
			string path = CachePath(url);
			try
			{
				// Both the data file and a valid meta are required, so a data file without a meta
				// is never read.
				if (File.Exists(path) && File.Exists(path + ".meta") && IsMetaValid(File.ReadAllText(path + ".meta")))
				{
					return File.ReadAllBytes(path);
				}
			}
			catch (IOException e)
			{
				PSLog.W(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, "Cache read failed {0}: {1}", url, e.Message));
			}
			return null;
		}

		private void WriteDisk(string url, CacheType type, object cacheValue, byte[] data)
		{
			string path = CachePath(url);
			try
			{
				// The data is written before its meta, and ReadDisk needs the meta, so a write
				// that fails before the meta leaves nothing readable from this call.
				Directory.CreateDirectory(CacheFolder);
				File.WriteAllBytes(path, data);
				File.WriteAllText(path + ".meta", MetaFor(type, cacheValue));
			}
			catch (IOException e)
			{
				PSLog.W(CommonLogCategories.HTTP, true)(PSLog.Format(CommonLogCategories.HTTP, "Cache write failed {0}: {1}", url, e.Message));
			}
		}

		// A path without a scheme is relative to the static content server (or the game host).
		private static string ResolveUrl(string url)
		{
			// A URL with a scheme is used as is; any other string is joined to the static content
			// server root.
			if (url.Contains("://"))
			{
				return url;
			}
			string root = GameController.GetGlobalString("static_content_server_url", ProjectSettings.GetGameHost());
			return Utils.CombineURL(root, url);
		}

		#endregion
	}
}
