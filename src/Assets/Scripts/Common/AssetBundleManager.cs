/*
 * Manages Unity asset bundles: it describes bundles through hashtable configs, downloads remote
 * bundles over HTTP or reads local ones from disk, keeps loaded bundles in a name-keyed dictionary
 * and serves assets from them. A master config parses a bundle list plus named collections of
 * indexes into that list. Loading a master config downloads its bundles one after another through
 * DownloadAssetBundles, then registers it and tells sprite loaders in the current scene. Downloads
 * and file loads share the loadingBundle flag: each coroutine waits for it, rechecks the
 * dictionary, then fetches. Sprite collection bundles become cached tk2d collection data and are
 * then unloaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Persistent singleton; the static wrappers below start their coroutines on Instance, so they
	/// need the singleton to exist.
	/// </summary>
	public class AssetBundleManager : PersistentSingleton<AssetBundleManager, ReuseGameObject>
	{
		/// <summary>
		/// The bundle destination path.
		/// </summary>
		public const string BUNDLE_DEST_PATH = "AssetBundles";
		
		/// <summary>
		/// The extension of bundles.
		/// </summary>
		public const string BUNDLE_EXTENSION = "bundle";

		#region Classes

		/// <summary>
		/// One bundle entry: a lowercased name, version, URL prefix and type, whether a failure
		/// aborts a batch load (IsRequired), and whether it is read from local storage instead of
		/// downloaded (IsPreInstalled).
		/// </summary>
		public class BundleConfig
		{
			/// <summary>
			/// Always held in lowercase through the Name setter, so the duplicate check and the
			/// collection cache compare lowercase names.
			/// </summary>
			private string name = string.Empty;
			
			public string Prefix = string.Empty;

			public BundleType Type = BundleType.Normal;

			public bool IsRequired = false;
			
			public bool IsPreInstalled = false;

			/// <summary>
			/// -1 marks an unknown version and is the default when the config has none.
			/// </summary>
			public int Version = -1;

			public BundleConfig(string name, int version, string prefix, BundleType type, bool isRequired = false, bool isPreInstalled = false)
			{
				Name = name;
				Version = version;
				Prefix = prefix;
				Type = type;
				IsRequired = isRequired;
				IsPreInstalled = isPreInstalled;
			}
			
			/// <summary>
			/// Unlike the other constructor, isrequired defaults to true here, so a bundle entry
			/// without that key is treated as required and its failure stops a batch load.
			/// </summary>
			public BundleConfig(Hashtable hash)
			{
				Name = hash.Get<string>("name", string.Empty);
				Version = hash.Get<int>("version", -1);
				Prefix = hash.Get<string>("prefix", string.Empty);
				Type = hash.GetEnum<BundleType>("type", BundleType.Normal);
				IsRequired = hash.Get<bool>("isrequired", true);
				IsPreInstalled = hash.Get<bool>("ispreinstalled", false);
			}

			public string Name
			{
				get
				{
					return name;
				}

				set
				{
					// Lowercased on every assignment, so "Icons" and "icons" become the same key;
					// a null value throws here.
					name = value.ToLowerInvariant();
				}
			}

			public static BundleConfig CreateOrNull(Hashtable hash)
			{
				if (hash == null)
					return null;

				return new BundleConfig(hash);
			}

			/// <summary>
			/// Entries that are not hashtables are skipped, and a later entry whose lowercased name
			/// was already added is dropped, so the first occurrence wins. A null array throws.
			/// </summary>
			public static List<BundleConfig> CreateFromArray(ArrayList array)
			{
				List<BundleConfig> result = new List<BundleConfig>();
				for (int i = 0; i < array.Count; ++i)
				{
					Hashtable hash = array[i] as Hashtable;
					if (hash == null)
						continue;

					BundleConfig bundle = CreateOrNull(hash);
					if (bundle == null || result.FindIndex(b => { return b.Name.Equals(bundle.Name); }) != -1)
						continue;

					result.Add(bundle);
				}
				return result;
			}

			public string GetName()
			{
				// Collection bundles are stored and downloaded under name@platform, for example
				// "heroes@<tk2d platform>", while the other types use the plain name.
				return Type == BundleType.Collection ? GenerateCollectionName(Name) : Name;
			}

			public int GetVersion()
			{
				return Version;
			}

			public string GetDownloadURL()
			{
				// Uses GetName, so collection bundles resolve to their platform-specific file.
				return GenerateAssetBundleURL(GetName(), GetVersion(), IsPreInstalled, Prefix);
			}

			/// <summary>
			/// Starts the download on the singleton and returns at once; unlike a master config's
			/// Load, it registers nothing.
			/// </summary>
			public void Load(System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
			{
				AssetBundleManager.DownloadAssetBundleStatic(this, onFinished, onUpdate);
			}
		} // !BundleConfig

		/// <summary>
		/// Parsed master manifest: a "config" table whose values act as overrides, a "bundles"
		/// array of BundleConfig entries, and a "collection" table mapping collection names to
		/// lists of bundle names.
		/// </summary>
		public class MasterBundleConfig
		{

			/// <summary>
			/// The name of the master bundle.
			/// </summary>
			public string Name;

			/// <summary>
			/// The version of this master bundle.
			/// </summary>
			public int Version;

			/// <summary>
			/// The prefix of the master bundle.
			/// </summary>
			public string Prefix;

			/// <summary>
			/// Whether the master bundle is pre-installed.
			/// </summary>
			public bool IsPreInstalled;

			/// <summary>
			/// The collection of sub bundles.
			/// </summary>
			public Dictionary<string, List<int>> BundleCollection;

			/// <summary>
			/// The array of the sub bundles.
			/// </summary>
			public List<BundleConfig> BundleList;

			/// <summary>
			/// A missing "config" table becomes an empty one, so the name and prefix fall back to
			/// empty strings and no overrides apply below.
			/// </summary>
			public MasterBundleConfig(Hashtable hash)
			{
			
				Hashtable rootHash = hash.Get<Hashtable>("config", new Hashtable());
				Name = rootHash.Get<string>("name", string.Empty);
				Version = rootHash.Get<int>("version");
				Prefix = rootHash.Get<string>("prefix", string.Empty);
				IsPreInstalled = rootHash.Get<bool>("ispreinstalled");
				BundleCollection = new Dictionary<string, List<int>>();
				BundleList = new List<BundleConfig>();

				bool isPreinstalled = IsPreInstalled;
				bool rootHashHasVersion = rootHash.ContainsKey("version");
				bool rootHashHasPrefix = rootHash.ContainsKey("prefix");
				bool rootHashHasIsPreinstall = rootHash.ContainsKey("ispreinstalled");


				// For pre-installed masters, a version found in the bundle settings metadata
				// replaces the config version; -1 means no metadata was found and the config value
				// stays.
				if ( isPreinstalled )
				{
					int iBundleVersionCal = GetBundleVersionStatic(Name,false);
					Version = (iBundleVersionCal == -1) ? Version : iBundleVersionCal;
				}

				try
				{
					BundleList = AssetBundleManager.BundleConfig.CreateFromArray(hash.Get<ArrayList>("bundles", new ArrayList())).RemoveDuplicates(true);
					
					// apply version
					for (int bundleIdx = 0; bundleIdx < BundleList.Count; bundleIdx++)
					{
						// Root values override each bundle only when the key is present in
						// "config". For example, a root version 5 turns a bundle's version 3 into
						// 5. Pre-installed masters always push their version, which may have come
						// from the settings metadata above.
						if ( rootHashHasVersion || isPreinstalled)
							BundleList[bundleIdx].Version = Version;

						if( rootHashHasPrefix )
							BundleList[bundleIdx].Prefix = Prefix;
						
						if ( rootHashHasIsPreinstall )
							BundleList[bundleIdx].IsPreInstalled = IsPreInstalled;
					}

					// Each collection key is lowercased and each listed name is matched
					// case-insensitively against BundleList. Names not in the list are dropped and
					// repeats are stored once, so ["a","b","a","zz"] keeps just the indexes of a
					// and b. Because indexes are stored, BundleList must not be reordered after
					// this point.
					Hashtable collectionHash = hash.Get<Hashtable>("collection", new Hashtable());
					foreach (string collection in collectionHash.Keys)
					{
						string key = collection.ToLowerInvariant();
						BundleCollection[key] = new List<int>();
						// A collection value that is not an ArrayList makes this loop throw, which
						// the catch below logs.
						foreach (string bundleName in collectionHash[collection] as ArrayList)
						{
							int index = BundleList.FindIndex(b => { return b.Name.EqualsIgnoreCase(bundleName); });
							if (index != -1 && BundleCollection[key].FindIndex(b => { return b == index; }) == -1)
								BundleCollection[key].Add(index);
						}
					}

				}
				catch (System.Exception e)
				{
					// After an exception the object keeps whatever was filled in before the
					// failure; IsValid only reports false if BundleList ended up empty.
					Debug.LogError("Failed to create MasterBundleConfig. " + e);
				}
			}

			public static MasterBundleConfig CreateOrNull(Hashtable hash)
			{
				if (hash == null)
					return null;

				return new MasterBundleConfig(hash);
			}

			public static MasterBundleConfig CreateOrNull(string filename)
			{
				return CreateOrNull(Utils.ReadHashFromFile(filename));
			}

			/// <summary>
			/// Valid when at least one bundle was parsed.
			/// </summary>
			public bool IsValid()
			{
				return BundleList.Count > 0;
			}

			/// <summary>
			/// Pre-installed masters count as downloaded without any check. Otherwise every bundle
			/// must be in Unity's cache under its URL and version.
			/// </summary>
			public bool IsDownloaded()
			{
				if (!IsPreInstalled)
				{
					foreach (BundleConfig bundle in BundleList)
					{
						if (!AssetBundleManager.Instance.HasCachedBundle(bundle))
							return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Downloads the bundles without registering the master, so no events fire and no
			/// sprite loaders are notified.
			/// </summary>
			public void DownloadLoad(System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
			{
				AssetBundleManager.DownloadAssetBundlesStatic(this.BundleList, onFinished, onUpdate);
			}

			public void Load(System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
			{
				// Registration happens through OnFinished once all bundles have finished.
				AssetBundleManager.DownloadAssetBundlesStatic(this.BundleList, success =>
				{
					OnFinished(success, onFinished);
				}, onUpdate);
			}

			/// <summary>
			/// Lets a caller coroutine yield until every bundle is processed and the master is
			/// registered on success.
			/// </summary>
			public IEnumerator LoadAndWait(System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
			{
				yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.Instance.DownloadAssetBundles(this.BundleList, success =>
				{
					OnFinished(success, onFinished);
				}, onUpdate));
			}

			/// <summary>
			/// Registration runs before the caller's callback, so the callback already sees this
			/// config in MasterBundles.
			/// </summary>
			private void OnFinished(bool success, System.Action<bool> onFinished = null)
			{
				if (success)
				{
					AssetBundleManager.Instance.RegisterMasterBundle(this);
				}

				if (onFinished != null)
				{
					onFinished(success);
				}
			}

			/// <summary>
			/// Does nothing without a live singleton. Otherwise it unregisters first, then unloads
			/// each bundle, which for collection bundles also destroys their cached collection
			/// data.
			/// </summary>
			public void Unload(bool unloadAllLoadedObjects = false)
			{
				if (AssetBundleManager.Instance != null)
				{
					AssetBundleManager.Instance.UnregisterMasterBundle(this);

					foreach (BundleConfig bundle in BundleList)
					{
						AssetBundleManager.Instance.UnLoadAssetBundle(bundle, unloadAllLoadedObjects);
					}
				}
			}

			/// <summary>
			/// Returns the stored list itself, so changes by the caller affect this config; returns
			/// null for an unknown collection.
			/// </summary>
			public List<int> GetIndexListFromCollection(string collection)
			{
				string key = collection.ToLowerInvariant();
				if (BundleCollection.ContainsKey(key))
				{
					return BundleCollection[key];
				}

				return null;
			}

			/// <summary>
			/// Maps stored indexes back to configs; returns null for an unknown collection.
			/// </summary>
			public List<BundleConfig> GetBundlesFromCollection(string collection)
			{
				List<int> indexList = GetIndexListFromCollection(collection);
				if (indexList != null)
				{
					List<BundleConfig> result = new List<BundleConfig>();
					foreach (int index in indexList)
					{
						result.Add(this.BundleList[index]);
					}
					return result;
				}

				return null;
			}

			/// <summary>
			/// Returns an empty list rather than null when the collection is unknown. It keeps only
			/// entries whose name matches case-insensitively.
			/// </summary>
			public List<BundleConfig> GetBundlesFromCollectionWithName(string collection, string bundleName)
			{
				List<BundleConfig> result = new List<BundleConfig>();
				var bundleConfigList = GetBundlesFromCollection(collection);
				if (bundleConfigList == null)
					return result;
				for (int i = 0; i < bundleConfigList.Count; i++)
				{
					BundleConfig item = bundleConfigList[i];
					if (item.Name.EqualsIgnoreCase(bundleName))
						result.Add(item);
				}
				return result;
			}
		}

		/// <summary>
		/// Wraps one AssetBundle and caches the objects taken from it. With FullyLoad, the first
		/// Load call pulls every asset into Objects.
		/// </summary>
		public class AssetBundleInstance
		{
			public AssetBundleInstance(AssetBundle bundle, bool fullyLoad = false)
			{
				Bundle = bundle;
				FullyLoad = fullyLoad;
				Objects = new List<Object>();
			}

			public AssetBundle Bundle
			{
				get;
				private set;
			}

			public AssetBundleState BundleState
			{
				get;
				private set;
			}

			public List<Object> Objects
			{
				get;
				private set;
			}

			public bool FullyLoad
			{
				get;
				private set;
			}

			/// <summary>
			/// In fully loaded mode the cache is filled once, and the state check stops it being
			/// rebuilt. A cache miss loads the asset by name from the bundle and caches it only if
			/// it casts to T. A wrong-typed or missing asset returns null and is not cached.
			/// </summary>
			public T Load<T>(string objectName) where T : class
			{
				if (FullyLoad && BundleState != AssetBundleState.FullyLoaded)
				{
					Objects = new List<Object>(Bundle.LoadAllAssets());
					BundleState = AssetBundleState.FullyLoaded;
				}

				if (!FullyLoad)
				{
					BundleState = AssetBundleState.Loaded;
				}

				// A cached object of another type still matches by name, and the 'as T' then
				// yields null.
				int index = FindObject(objectName);
				if (index != -1)
				{
					return Objects[index] as T;
				}

				Object asset = Bundle.LoadAsset(objectName);
				T result = asset as T;
				if (result != null)
				{
					Objects.Add(asset);
					return result;
				}

				return null;
			}

			/// <summary>
			/// Matches names exactly, including case, and skips entries that Unity reports as
			/// destroyed.
			/// </summary>
			public int FindObject(string objectName)
			{
				for (int i = 0; i < Objects.Count; i++)
				{
					Object item = Objects[i];
					if (item != null && item.name.Equals(objectName))
					{
						return i;
					}
				}

				return -1;
			}

			/// <summary>
			/// Only the state changes; Objects keeps its references.
			/// </summary>
			public void Unload(bool unloadAllLoadedObjects = false)
			{
				Bundle.Unload(unloadAllLoadedObjects);
				BundleState = AssetBundleState.Unloaded;
			}
		}

		public enum AssetBundleState
		{
			Unloaded = 0,
			Loaded = 1,
			FullyLoaded = 2,
		}

		public enum BundleType
		{
			Normal = 0,
			ShoutBank = 1,
			Collection = 2,
			AnimationBank = 3,
		}
		
		#endregion // Classes

		#region Properties

		public event System.Action<MasterBundleConfig> OnMasterBundleLoaded;
		public event System.Action<MasterBundleConfig> OnMasterBundleUnloaded;

		public List<MasterBundleConfig> MasterBundles
		{
			get
			{
				return this.masterBundles;
			}
		}

		/// <summary>
		/// When set, a version folder is inserted in bundle paths: version 12 of "ui" becomes
		/// "12/ui.bundle" rather than "ui.bundle".
		/// </summary>
		public static bool UseVersionURL
		{
			get
			{
				return BundleSettings.GetInstance().Settings.UseVersionURL;
			}
		}

		public static bool UseStaticCDN
		{
			get
			{
				return BundleSettings.GetInstance().Settings.UseStaticCDN;
			}
		}

		/// <summary>
		/// Chooses the "pro" or "pre" segment of the static CDN path from the project environment.
		/// </summary>
		public static bool UseStaticPro
		{
			get
			{
				return ProjectSettings.GetEnvironment() == GameController.EnvironmentType.Production;
			}
		}
		
		#endregion // Properties

		#region Fields

		private List<MasterBundleConfig> masterBundles = new List<MasterBundleConfig>();
		
		/// <summary>
		/// The single record of loaded bundles, keyed by GetName for configs or by the name given
		/// to the file loader. HasAssetBundle, the getters and the unload methods all use it.
		/// </summary>
		private Dictionary<string, AssetBundle> assetBundlesList = new Dictionary<string, AssetBundle>();

		/// <summary>
		/// Cache of loaded sprite collection data keyed by collection name
		/// </summary>
		private Dictionary<string, tk2dSpriteCollectionData> collectionDataCache = new Dictionary<string, tk2dSpriteCollectionData>();

		/// <summary>
		/// Whether there is a loading happening now or not, only load one at a time
		/// </summary>
		private bool loadingBundle = false;

		#endregion // Fields

		#region Constructor

		public AssetBundleManager()
		{

		}

		/// <summary>
		/// Relative project path Assets/AssetBundles/Temp.
		/// </summary>
		public static string GetBundleTempPath()
		{
			return Utils.CombinePaths("Assets", BUNDLE_DEST_PATH, "Temp");
		}

		public static string GetBundleCopyPath()
		{
			return Utils.CombinePaths(GetBundleTempPath(), "Copies");
		}

		#endregion // Constructor

		#region Implement asset bundle manager universal singleton

		protected override void OnAwake()
		{
			base.OnAwake();
		}

		#endregion


		/// <summary>
		/// Notify all widgets loaded callbacks
		/// </summary>
		private void RegisterMasterBundle(MasterBundleConfig masterBundle)
		{
			// The loaded event fires only when AddUnique reports a new entry, but the sprite
			// loaders below are notified on every registration.
			if (masterBundles.AddUnique(masterBundle) && OnMasterBundleLoaded != null)
			{
				OnMasterBundleLoaded(masterBundle);
			}

			// Let all widgets know the master bundle has been loaded
			Scene currentScene = GameController.Instance != null ? GameController.Instance.CurrentScene : null;
			if (currentScene != null)
			{
				// Only loaders that do not load on start are refreshed. Loaders bound to a master
				// bundle load from this one; the others reload their current collection.
				var spriteLoaders = currentScene.GetAllChildrenWidgetRecursive<SpriteLoader>(currentScene.gameObject, false);
				foreach (SpriteLoader loader in spriteLoaders)
				{
					if (!loader.LoadOnStart)
					{
						if (loader.UseMasterBundle)
						{
							loader.Load(masterBundle, true);
						}
						else
						{
							loader.LoadFromCurrentCollection();
						}
					}
				}
			}
		}

		private void UnregisterMasterBundle(MasterBundleConfig masterBundle)
		{
			// The unloaded event fires only if the config was actually registered.
			if (masterBundles.Remove(masterBundle))
			{
				if (OnMasterBundleUnloaded != null)
				{
					OnMasterBundleUnloaded(masterBundle);
				}
			}
		}

		/// <summary>
		/// Load resource from static redirector.
		/// </summary>
		/// <param name="path">The path to the resource.</param>
		/// <param name="onFinished">The onFinished callback to call when coroutine ends</param>
		public static void LoadResourceAsyncStatic(string path, System.Action<GameObject> onFinished)
		{
			Instance.StartCoroutine(Instance.LoadResourceAsync(path, onFinished));
		}

		/// <summary>
		/// Passes the loaded asset as a GameObject, which is null if it is missing or of another
		/// type; onFinished must not be null.
		/// </summary>
		public IEnumerator LoadResourceAsync(string path, System.Action<GameObject> onFinished)
		{
			ResourceRequest request = Redirector.LoadResourceAsync<GameObject>(path);
			yield return request;
			onFinished(request.asset as GameObject);
		}


		#region Asset bundle loading/downloading

		/// <summary>
		/// Determines if the asset exists already
		/// </summary>
		public bool HasCachedBundle(BundleConfig bundle, Dictionary<string, string> urlParams = null)
		{
			return HasCachedBundle(bundle.GetName(), bundle.Version, 
				bundle.IsPreInstalled, bundle.Prefix, urlParams);
		}

		/// <summary>
		/// Determines if the asset exists already
		/// </summary>
		public bool HasCachedBundle(string bundleName, int version, bool isPreInstalled, string prefix = "", 
			Dictionary<string, string> urlParams = null)
		{
			// The cache lookup uses the URL with a bundle_version query parameter and the same
			// version. The parameter is added to the caller's dictionary, and Dictionary.Add
			// throws if that dictionary already holds "bundle_version".
			string url = GenerateAssetBundleURL(bundleName, version, isPreInstalled, prefix);
			if (urlParams == null)
			{
				urlParams = new Dictionary<string, string>();
			}
			urlParams.Add("bundle_version", version.ToString());
			return Caching.IsVersionCached(url.BuildURL(urlParams), version);
		}

		public static string GenerateAssetBundleLocalPath(string bundleName, int version, bool isPreInstalled,
			string prefix = "")
		{
			// Bundles that are not pre-installed resolve to the project's Assets/AssetBundles~
			// folder beside the data path. Pre-installed bundles resolve to AssetBundles under
			// streaming assets.
			string basePath = !isPreInstalled ? 
				Utils.CombinePaths(Path.GetDirectoryName(Application.dataPath), "Assets", "AssetBundles~") : 
				Utils.CombinePaths(Application.streamingAssetsPath, BUNDLE_DEST_PATH);

			// The result is base/platform/prefix/file, for example
			// <base>/<platform>/<prefix>/12/ui.bundle when version URLs are on.
			string url = Utils.CombineURL(
				basePath,
				ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(),
				prefix,
				string.Format("{0}.{1}", (UseVersionURL ? string.Format("{0}/{1}", version, bundleName) : bundleName), BUNDLE_EXTENSION));

			return url.Contains("://") ? url : string.Format("file://{0}", url);
		}

		public static string GenerateAssetBundleURL(string bundleName, int version, bool isPreInstalled,
			string prefix = "")
		{
			// Pre-installed bundles never hit the network; their "URL" is the local file path.
			if (isPreInstalled)
			{
				return GenerateAssetBundleLocalPath(bundleName, version, isPreInstalled, prefix);
			}

			// The host is either the fixed static CDN with a pro/pre segment or the global
			// "static_content_server_url". Then come unity/assetBundles, the parent project name,
			// the platform, the prefix and the file name.
			return Utils.CombineURL(
				UseStaticCDN ? string.Format("static.cdn.example/{0}", UseStaticPro ? "pro" : "pre") : GameController.GetGlobalString("static_content_server_url"), 
				"unity",
				"assetBundles",
				ProjectSettings.GetParentName(),
				ProjectSettings.GetPlatformSettings().Platform.ToString().ToLowerInvariant(),
				prefix,
				string.Format("{0}.{1}", (UseVersionURL ? string.Format("{0}/{1}", version, bundleName) : bundleName), BUNDLE_EXTENSION));
		}

		public static void LoadAssetBundleFromFileStatic(string bundleName, int version, bool isPreInstalled, string prefix = "", System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.LoadAssetBundleFromFile(bundleName, version, isPreInstalled, prefix, onFinished, onUpdate));
		}

		/// <summary>
		/// Reads the bundle bytes from the local path and loads them from memory, storing the
		/// result under the given name.
		/// </summary>
		public IEnumerator LoadAssetBundleFromFile(string bundleName, int version, bool isPreInstalled, string prefix = "", System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{
			if (!HasAssetBundle(bundleName))
			{
				// Waits while any other file load or download holds the shared flag.
				while (loadingBundle)
				{
					yield return null;
				}
				
				loadingBundle = true;
				
				// Rechecks after waiting, because the coroutine that held the flag may have loaded
				// this same bundle; the flag is released before leaving.
				if (HasAssetBundle(bundleName))
				{
					loadingBundle = false;
					if (onFinished != null)
					{
						onFinished(true);
					}
					yield break;
				}

				string path = GenerateAssetBundleLocalPath(bundleName, version, isPreInstalled, prefix);
				int index = path.IndexOf("://");
				if (index != -1)
				{
					path = path.Substring(index + 3);
				}

				byte[] bytes = Utils.ReadFromFile(path);
				if (bytes != null && bytes.Length > 0)
				{						
					AssetBundleCreateRequest request = AssetBundle.LoadFromMemoryAsync(bytes);
					while (!request.isDone)
					{
						// Only progress below 1 is forwarded; callers get no final 1 from here.
						if (onUpdate != null && request.progress < 1)
						{
							onUpdate(request.progress);
						}
						yield return null;
					}
					
					bool result = request.assetBundle != null;
					if (result)
					{
						request.assetBundle.name = bundleName;
						// Dictionary.Add throws if the name is already present, which the recheck
						// under the flag prevents for loads that go through this manager.
						assetBundlesList.Add(bundleName, request.assetBundle);
					}

					if (onFinished != null)
					{
						onFinished(result);
					}
				}
				else
				{
					// A missing or empty file reports failure without loading anything.
					if (onFinished != null)
					{
						onFinished(false);
					}
				}

				loadingBundle = false;
			}
			else
			{
				if (onFinished != null)
				{
					onFinished(true);
				}
				yield return null;
			}
		}

		public static void DownloadAssetBundlesStatic(List<BundleConfig> bundles, System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.DownloadAssetBundles(bundles, onFinished, onUpdate));
		}

		/// <summary>
		/// Downloads bundles one at a time, in list order, and reports overall progress across the
		/// whole list.
		/// </summary>
		public IEnumerator DownloadAssetBundles(List<BundleConfig> bundles, System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{
			bool result = true;

			int numBundles = bundles.Count;
			float overrallProgress = 0;
			for (int i = 0; i < numBundles; ++i)
			{
				yield return StartCoroutine(DownloadAssetBundle(bundles[i], success =>
				{
					// A failed optional bundle is ignored. A failed required bundle clears result,
					// which stops the loop after that bundle.
					result &= bundles[i].IsRequired ? success : true;
				}, progress => {

					if (onUpdate != null)
					{
						// calculate the progress
						float digress = (i + progress) / numBundles;
						if (digress > overrallProgress)
						{
							overrallProgress = digress;
							onUpdate(overrallProgress);
						}
					}
				}));

				// we break out if one of the required bundle failed
				if (!result)
				{
					break;
				}
			}

			// The final 1 is sent only on success, so a failed batch leaves the last partial
			// value.
			if (result && onUpdate != null)
			{
				onUpdate(1);
			}

			if (onFinished != null)
			{
				onFinished(result);
			}
		}

		public static void DownloadAssetBundleStatic(BundleConfig bundle, System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{
			Instance.StartCoroutine(Instance.DownloadAssetBundle(bundle, onFinished, onUpdate));
		}

		/// <summary>
		/// Load an asset bundle.
		/// </summary>
		public IEnumerator DownloadAssetBundle(BundleConfig bundle, System.Action<bool> onFinished = null, System.Action<float> onUpdate = null)
		{

			// An already loaded bundle reports success at once without touching the flag.
			if (!HasAssetBundle(bundle))
			{
				WWW www = null;
				bool finished = false;

				string url = bundle.GetDownloadURL();
				int version = bundle.GetVersion();
				string bundleName = bundle.GetName();

				PSLog.D(CommonLogCategories.AssetBundles).Invoke(
					PSLog.Format(CommonLogCategories.AssetBundles, 
						"Downloading {0} v.{1}", url, version
					)
				);

				// Waits for the shared flag so only one fetch runs at a time.
				while (loadingBundle)
				{
					yield return null;

				}

				loadingBundle = true;

				// Rechecks after waiting, since the previous holder may have fetched this same
				// bundle.
				if (HasAssetBundle(bundleName))
				{
					loadingBundle = false;
					if (onFinished != null)
					{
						onFinished(true);
					}
					yield break;
				}

				// The response callback stores the bundle under its effective name and sets
				// finished on both success and failure.
				www = HTTPClient.Instance.DownloadAssetBundle(url, version, null,
					response =>
					{
						if (response.HasError || !response.HasBundle)
						{
							PSLog.W(CommonLogCategories.AssetBundles).Invoke(PSLog.Format(CommonLogCategories.AssetBundles, 
								"Failed to download bundle {0} v.{1} => {2}", bundleName, version, response.DisplayError
							));

							// On failure, any entry under this name is removed and failure is
							// reported.
							assetBundlesList.Remove(bundleName);
							if (onFinished != null)
							{
								onFinished(false);
							}

							finished = true;
						}
						else
						{
							PSLog.L(CommonLogCategories.AssetBundles).Invoke(PSLog.Format(CommonLogCategories.AssetBundles, 
								"Bundle downloaded {0} v.{1}", bundleName, version
							));

							AssetBundle newBundle = response.Bundle;
							newBundle.name = bundleName;

							assetBundlesList.Add(bundleName, newBundle);

							if (onFinished != null)
							{
								onFinished(true);
							}

							finished = true;
						}
					},
					progress => 
					{
						PSLog.D(CommonLogCategories.AssetBundles).Invoke(
							PSLog.Format(CommonLogCategories.AssetBundles, 
								"Downloading {0} v.{1} => {2}%", bundleName, 
								version, progress * 100
							)
						);
						if (onUpdate != null)
						{
							onUpdate(progress);
						}
					});

				yield return www;

				// Polls finished after the request, so the flag is released only once the response
				// callback has run.
				while (!finished)
				{
					yield return null;
				}

				loadingBundle = false;
			}
			else
			{
				if (onFinished != null)
				{
					onFinished(true);
				}
				yield return null;
			}
		}

		#endregion // Asset bundle loading/downloading


		#region Asset bundle accessing/unloading
		
		public static AssetBundle GetAssetBundleStatic(string bundleName)
		{
			return Instance.GetAssetBundle(bundleName);
		}

		public AssetBundle GetAssetBundle(string bundleName)
		{
			// Returns null for a bundle that is not loaded instead of throwing.
			return !HasAssetBundle(bundleName) ? null : assetBundlesList[bundleName];
		}

		/// <summary>
		/// Loads all sub assets in this asset bundle.
		/// </summary>
		public Object[] LoadAllFromBundle(string bundleName)
		{
			AssetBundle bundle = GetAssetBundle(bundleName);
			if (bundle != null)
			{
				return bundle.LoadAllAssets();
			}
			
			return new Object[0];
		}

		/// <summary>
		/// Loads an asset of this asset bundle.
		/// </summary>
		public T LoadComponentFromBundle<T>(string bundleName, string assetName) where T : Component
		{
			AssetBundle bundle = GetAssetBundle(bundleName);
			if (bundle != null)
			{
				// If the asset is missing or not a GameObject, the cast yields null and
				// GetComponent throws.
				return (bundle.LoadAsset(assetName) as GameObject).GetComponent(typeof(T)) as T;
			}

			return null;
		}

		/// <summary>
		/// Loads an asset of this asset bundle.
		/// </summary>
		public T LoadScriptableObjectFromBundle<T>(string bundleName, string assetName) where T : ScriptableObject
		{
			AssetBundle bundle = GetAssetBundle(bundleName);
			if (bundle != null)
			{
				return bundle.LoadAsset(assetName) as T;
			}

			return null;
		}

		/// <summary>
		/// Loads an asset of this asset bundle.
		/// </summary>
		public T GetAssetFromBundle<T>(string bundleName, string assetName) where T : Object
		{
			AssetBundle bundle = GetAssetBundle(bundleName);
			if (bundle != null)
			{
				return bundle.LoadAsset(assetName) as T;
			}

			return null;
		}

		/// <summary>
		/// Loads a main asset of this asset bundle.
		/// </summary>
		public Object GetMainAssetFromBundle(string bundleName)
		{
			AssetBundle bundle = GetAssetBundle(bundleName);
			if (bundle != null)
			{
				// The main asset is the asset named like the bundle itself.
				return bundle.LoadAsset(bundleName);
			}

			return null;
		}

		public void UnLoadAssetBundle(BundleConfig bundle, bool unloadAllLoadedObjects = false)
		{
			// Collection data is cached under the plain Name, while the bundle is keyed by
			// name@platform, so both keys are needed here.
			if (bundle.Type == BundleType.Collection && collectionDataCache.ContainsKey(bundle.Name) && collectionDataCache[bundle.Name] != null)
			{
				Utils.Destroy(collectionDataCache[bundle.Name].gameObject, 0);
				collectionDataCache.Remove(bundle.Name);
			}

			UnLoadAssetBundle(bundle.GetName(), unloadAllLoadedObjects);
		}


		/// <summary>
		/// Unloads this asset bundle.
		/// </summary>
		public void UnLoadAssetBundle(string bundleName, bool unloadAllLoadedObjects = false)
		{
			// Unloading an unknown name is a no-op.
			if (HasAssetBundle(bundleName))
			{
				assetBundlesList[bundleName].Unload(unloadAllLoadedObjects);
				assetBundlesList.Remove(bundleName);
			}
		}

		public bool HasAssetBundle(BundleConfig bundle)
		{
			return HasAssetBundle(bundle.GetName());
		}
		
		public bool HasAssetBundle(string bundleName)
		{
			return assetBundlesList != null && assetBundlesList.ContainsKey(bundleName);
		}

		/// <summary>
		/// Unloads all asset bundles.
		/// </summary>
		public void UnloadAll(bool unloadAllLoadedObjects = false)
		{			
			// Unloads every bundle and clears the dictionary; cached collection data is left as
			// is.
			foreach (KeyValuePair<string, AssetBundle> pair in assetBundlesList)
			{
				pair.Value.Unload(unloadAllLoadedObjects);
			}
			assetBundlesList.Clear();
		}

		/// <summary>
		/// Finds a component on the main asset prefab. With loadAll, every asset in the bundle is
		/// also loaded and the returned array is discarded.
		/// </summary>
		public Component LoadComponentFromMainAsset(System.Type type, string bundleName, bool loadAll = true)
		{
			GameObject prefab = GetMainAssetFromBundle(bundleName) as GameObject;
			if (prefab != null)
			{
				Component mono = prefab.GetComponent(type);
				if (mono)
				{
					if (loadAll)
					{
						LoadAllFromBundle(bundleName);
					}
					return mono;
				}
			}
			
			return null;
		}
		
		public T LoadComponentFromMainAsset<T>(string bundleName, bool loadAll = true) where T : Component
		{
			return LoadComponentFromMainAsset(typeof(T), bundleName, loadAll) as T;
		}

		public  static BundleDescriptor LoadAssetBundleStatic(string bundleName, bool loadAll = true)
		{
			if (Instance == null) return null;

			return Instance.LoadAssetBundle(bundleName, loadAll);
		}

		/// <summary>
		/// Returns the BundleDescriptor on the bundle's main asset, or null if the bundle or
		/// component is missing.
		/// </summary>
		public BundleDescriptor LoadAssetBundle(string bundleName, bool loadAll = true)
		{
			return LoadComponentFromMainAsset<BundleDescriptor>(bundleName, loadAll);
		}

		public static void UnLoadAssetBundleStatic(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
		{
			if (Instance != null)
			{
				Instance.UnLoadAssetBundle(bundle, unloadAllLoadedObjects);
			}
		}

		public void UnLoadAssetBundle(BundleDescriptor bundle, bool unloadAllLoadedObjects = false)
		{
			// Uses the descriptor's object name as the bundle key, so the main asset's name must
			// match the name the bundle is stored under.
			UnLoadAssetBundle(bundle.name, unloadAllLoadedObjects);
		}

		public void DumpBundle(string bundleName)
		{
			DumpBundle(GetAssetBundle(bundleName));
		}

		/// <summary>
		/// Logs the main asset, every asset and, for prefabs, their own and child components; a
		/// null bundle throws.
		/// </summary>
		public void DumpBundle(AssetBundle bundle)
		{
			StringBuilder builder = new StringBuilder();
			Object[] assets = bundle.LoadAllAssets();

			builder.AppendLine(string.Format("Bundle Info: {0}", bundle.name));
			builder.AppendLine("----------------------------------------");
			builder.AppendLine(string.Format(" - MainAsset: {0} ({1})", bundle.mainAsset.name, bundle.mainAsset.GetType()));
			builder.AppendLine(string.Format(" - Assets: {0}", assets.Length));

			foreach (Object asset in assets)
			{
				builder.AppendLine(string.Format("   - {0} ({1})", asset.name, asset.GetType()));
				GameObject prefab = asset as GameObject;
				if (prefab)
				{
					Component[] comps = prefab.GetComponents<Component>();
					builder.AppendLine(string.Format("     - Direct:"));
					foreach (Component comp in comps)
					{
						builder.AppendLine(string.Format("       - {0} ({1})", comp.name, comp.GetType()));
					}

					builder.AppendLine(string.Format("     - Children:"));
					comps = prefab.GetComponentsInChildren<Component>();
					foreach (Component comp in comps)
					{
						builder.AppendLine(string.Format("       - {0} ({1})", comp.name, comp.GetType()));
					}
				}
			}

			Debug.Log(builder.ToString());
		}
		
		#endregion // Asset bundle accessing
	
		#region Collection methods

		/// <summary>
		/// Lowercases the whole result, for example "Heroes" becomes "heroes@&lt;tk2d
		/// platform&gt;".
		/// </summary>
		public static string GenerateCollectionName(string collectionName)
		{
			return string.Format("{0}@{1}", collectionName, tk2dSystem.CurrentPlatform).ToLowerInvariant();
		}

		public tk2dSpriteCollectionData LoadCollection(BundleConfig bundle)
		{
			return LoadCollection(bundle.Name);
		}

		/// <summary>
		/// The cache uses the plain lowercase name, while the bundle key is name@platform and must
		/// already be loaded. The bundle's "definition.asset" builds collection data parented under
		/// this manager's game object. After that, later calls are served from the cache without
		/// the bundle. A missing bundle or definition logs a warning and returns null.
		/// </summary>
		public tk2dSpriteCollectionData LoadCollection(string collectionName)
		{
			collectionName = collectionName.ToLowerInvariant();
			if (collectionDataCache.ContainsKey(collectionName) && collectionDataCache[collectionName] != null)
			{
				return collectionDataCache[collectionName];
			}

			string bundleName = GenerateCollectionName(collectionName);
			CollectionDefinitionConfig definition = LoadScriptableObjectFromBundle<CollectionDefinitionConfig>(bundleName, "definition.asset");
			if (definition == null)
			{
				PSLog.W(CommonLogCategories.AssetBundles).Invoke(
					PSLog.Format(CommonLogCategories.AssetBundles, 
					"Missing definition for collection: {0}", 
					bundleName));
				return null;
			}
			

			// Create collection data
			collectionDataCache[collectionName] = definition.CreateCollectionData(collectionName, gameObject);

			// The bundle is no longer needed once the collection data exists
			if (collectionDataCache[collectionName] != null)
			{
				UnLoadAssetBundle(bundleName,false);
			}

			return collectionDataCache[collectionName];
		}

		/// <summary>
		/// Checks only whether the bundle is loaded, so it returns false once LoadCollection has
		/// unloaded the bundle, even while the collection data is cached.
		/// </summary>
		public bool HasCollection(string collectionName)
		{
			return HasAssetBundle(GenerateCollectionName(collectionName));
		}

		/// <summary>
		/// Looks up the version in the bundle settings metadata and returns -1 when no entry
		/// exists.
		/// </summary>
		public static int GetBundleVersionStatic(string bundleName, bool createEmpty = true)
		{
			BundleSettings bundleSettings = BundleSettings.GetInstance();

			// Search to see if we have bundle meta data that is associated to this bundle
			int index = bundleSettings.FindBundleMeta(bundleName);
			if (index != -1)
			{
				return bundleSettings.BundleMetaData[index].BundleVersion;
			}

			return -1;
		}
		
		public int GetBundleVersion(string bundleName, bool createEmpty = true)
		{
			return GetBundleVersionStatic(bundleName, createEmpty);
		}
		
		#endregion // Collection methods
	}
}
