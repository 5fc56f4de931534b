/*
 * Gives each subclass T1 one MonoBehaviour instance that persists across scene loads, with the
 * flag type T2 choosing the options through marker interfaces: hidden in the hierarchy, no
 * spawning, or a shared container GameObject. Instance resolves in order: the cached instance,
 * then a scene search, then a newly built GameObject. Once OnShutdown has set IsDead, Instance
 * returns null. Awake keeps the first instance, destroys the GameObject of any later one, and
 * subscribes the travel events. Unity messages reach the virtual hooks only on the live instance.
 */
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Only the marker interfaces of a flag type matter, read through typeof(T2), so the protected
	/// constructor is never needed to pick options.
	/// </summary>
	public abstract class PersistentSingletonFlag
	{
		protected PersistentSingletonFlag(){}
	}

	public class ShowInHierarchy : PersistentSingletonFlag, IShowInHierarchy
	{
	}

	public class ShowInHierarchyNoSpawn : ShowInHierarchy, ICanNotSpawn
	{
	}

	public class HideInHierarchy : PersistentSingletonFlag, IHideInHierarchy
	{
	}

	/// <summary>
	/// Hide() returns false whenever ICanNotSpawn is present, so this flag does not set
	/// HideAndDontSave.
	/// </summary>
	public class HideInHierarchyNoSpawn : HideInHierarchy, ICanNotSpawn
	{
	}

	public class ReuseGameObject : PersistentSingletonFlag, IReuseGameObject
	{
	}

	public class PersistentSingletonStatics
	{
		/// <summary>
		/// Shared by every singleton whose flag implements IReuseGameObject; the first
		/// BuildNewInstance that needs it creates it.
		/// </summary>
		public static GameObject Container;
	}

	public class PersistentSingleton<T1, T2> : MonoBehaviour where T1 : PersistentSingleton<T1, T2> where T2 : PersistentSingletonFlag
	{
		public delegate void OnSingletonDestroyedDelegae();
		public delegate void OnPostAwakeDelegate();
		public delegate void OnPostStartDelegate();

		public OnSingletonDestroyedDelegae OnSingletonDestroyed;
		/// <summary>
		/// Static members live per closed generic type, so each T1 has its own OnPostAwake,
		/// _instance, IsDead and IsReady.
		/// </summary>
		public static OnPostAwakeDelegate OnPostAwake;
		public static OnPostStartDelegate OnPostStart;
		protected static T1 _instance {get ; private set;}
		/// <summary>
		/// Set only in OnShutdown.
		/// </summary>
		public static bool IsDead {get; private set;}
		public static bool IsReady {get; private set;}

		public static T1 Instance
		{
			get
			{
				if (IsDead)
					return null;
				return _instance ?? TryToFindObject() ?? BuildNewInstance();
			}
			private set { _instance = value; }
		}

		void Awake()
		{
			var monoComponent = this as T1;
			if (_instance == null)
			{
				_instance = monoComponent;
				if(_instance != null)
				{
					SetupInstance();
					if( OnPostAwake != null )
					{
						OnPostAwake();
					}
				}
			}
			else if (monoComponent != _instance)
			{
				Utils.Destroy(gameObject);
			}

			if (monoComponent == _instance)
			{
				// Removing before adding keeps a repeated Awake from subscribing the same handler
				// twice.
				GameController.OnTravelStart -= OnTravelToSceneStarted;
				GameController.OnTravelStart += OnTravelToSceneStarted;
				GameController.OnTravelComplete -= OnTravelToSceneCompleted;
				GameController.OnTravelComplete += OnTravelToSceneCompleted;
				OnAwake();
			}
		}

		protected virtual void OnAwake()
		{
		}

		void Start()
		{
			if( _instance == this )
			{
				if (OnPostStart != null)
				{
					OnPostStart();
				}
				// Set after OnPostStart listeners run but before OnStart.
				IsReady = true;

				OnStart();
			}

		}

		protected virtual void OnStart()
		{
		}

		void LateUpdate()
		{
			if( _instance == this )
			{
				OnLateUpdate();
			}
		}

		protected virtual void OnLateUpdate()
		{
		}

		void OnDestroy()
		{
			if (OnSingletonDestroyed != null)
				OnSingletonDestroyed();
		}

		void OnApplicationQuit()
		{
			if( _instance == this )
			{
				OnAppQuit();
			}

			// Also raised here. ConditionalShutdown checks IsDead, so OnShutdown runs once even
			// though OnDestroy raises the same delegate later.
			if (OnSingletonDestroyed != null)
				OnSingletonDestroyed();
		}

		protected virtual void OnAppQuit()
		{
		}

		void OnApplicationPause(bool pauseStatus)
		{
			if( _instance == this )
			{
				OnPause(pauseStatus);
			}
		}

		protected virtual void OnPause(bool pauseStatus){}
		
		protected virtual void OnTravelToSceneStarted(string prevScene, string newScene)
		{
		}

		protected virtual void OnTravelToSceneCompleted(string prevScene, string newScene)
		{
			// Overrides should call base to keep re-registering server commands after each scene
			// travel.
			RegisterServerCommands();
		}

		public virtual void RegisterServerCommands()
		{

		}

		public static T1 GetInstance()
		{
			return Instance;
		}

		public static T1 ThereCanBeOnlyOne()
		{
			return Instance;
		}

		static bool Hide()
		{
			return !NoSpawn() && typeof(IHideInHierarchy).IsAssignableFromX(typeof(T2));
		}

		static bool ShouldReuseGameObject()
		{
			return typeof(IReuseGameObject).IsAssignableFromX(typeof(T2));
		}

		static bool NoSpawn()
		{
			return typeof(ICanNotSpawn).IsAssignableFromX(typeof(T2));
		}

		static T1 TryToFindObject()
		{
			// If the found object's Awake has not yet run, it later sees _instance equal to
			// itself. It then skips SetupInstance and OnPostAwake but still subscribes travel
			// events and calls OnAwake.
			_instance = FindObjectOfType<T1>();
			if (_instance != null)
			{
				PSLog.D(CommonLogCategories.PersistentSingleton, true)(PSLog.Format(CommonLogCategories.PersistentSingleton, "Found {0}", _instance.name));
				SetupInstance();
			}

			return _instance;
		}

		static T1 BuildNewInstance()
		{
			if (NoSpawn())
			{
				return _instance;
			}

			var shouldReuse = ShouldReuseGameObject();
			// A reusing singleton joins the shared container; any other singleton gets its own
			// GameObject named after T1.
			GameObject go = (shouldReuse && PersistentSingletonStatics.Container != null) ? PersistentSingletonStatics.Container : new GameObject();
			if (shouldReuse)
			{
				if (PersistentSingletonStatics.Container == null)
				{
					PersistentSingletonStatics.Container = go;
					PersistentSingletonStatics.Container.name = string.Format("{0}.Container", typeof(PersistentSingletonStatics).ToString());
				}
				
			}
			else
			{
				go.name = typeof(T1).ToString();
				go.hideFlags = Hide() ? HideFlags.HideAndDontSave : go.hideFlags;
			}


			// Unity runs Awake inside AddComponent on an active GameObject, so Awake has already
			// assigned _instance and called SetupInstance by the time this stores the same
			// component.
			_instance = go.AddComponent<T1>();

			PSLog.D(CommonLogCategories.PersistentSingleton, true)(PSLog.Format(CommonLogCategories.PersistentSingleton, "Building new {0}", typeof(T1).ToString()));
			return _instance;
		}

		protected GameObject CreateChildGameObject(string goName)
		{
			// Creates a root object that is not parented; T1 "TaldaRio.Foo" with goName "Bar"
			// gives "TaldaRio.Foo.Bar".
			return new GameObject(string.Format("{0}.{1}", typeof(T1).ToString(), goName));
		}


		static void SetupInstance()
		{
			_instance.hideFlags = Hide() ? HideFlags.HideAndDontSave : _instance.hideFlags;
			_instance.OnSingletonDestroyed += _instance.ConditionalShutdown;
			// DontDestroyOnLoad is only allowed in play mode, so edit-mode instances skip it.
			if (Application.isPlaying)	
				DontDestroyOnLoad(_instance.gameObject);
		}

		void ConditionalShutdown()
		{
			if (!IsDead)
				OnShutdown();
		}

		/// <summary>
		/// Overrides should call base so IsDead is set and the travel handlers are removed.
		/// </summary>
		protected virtual void OnShutdown()
		{
			IsDead = true;
			GameController.OnTravelComplete -= OnTravelToSceneCompleted;
			GameController.OnTravelStart -= OnTravelToSceneStarted;
		}
	}
}
