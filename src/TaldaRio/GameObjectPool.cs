using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// Pools of instances of prefabs: Request() hands out an inactive instance (made when none is free and the
	/// pool may grow), Return() deactivates it and keeps it under the pool for the next request.
	/// </summary>
	public class GameObjectPool : PersistentSingleton<GameObjectPool, ReuseGameObject>
	{
		public enum PoolBehaviorType
		{
			/// <summary>The pool holds InitialSize instances (any number when InitialSize is negative).</summary>
			Default,
			/// <summary>The pool grows on demand up to MaxSize (without limit when MaxSize is negative).</summary>
			AutoGrow
		}

		/// <summary>Told when an instance leaves the pool and when it comes back.</summary>
		public interface IPooledGameObject
		{
			void OnRequested();
			void OnReturned();
		}

		public class PoolConfig
		{
			public int InitialSize { get; private set; }
			public int MaxSize { get; private set; }
			public PoolBehaviorType Behavior { get; private set; }

			public PoolConfig(int initialSize, int maxSize, PoolBehaviorType behavior)
			{
				InitialSize = initialSize;
				MaxSize = maxSize;
				Behavior = behavior;
			}
		}

		public class Pool
		{
			private readonly GameObject prefab;
			private readonly PoolConfig config;
			private readonly Transform root;
			private readonly Stack<GameObject> free = new Stack<GameObject>();
			private readonly List<GameObject> all = new List<GameObject>();

			public Pool(GameObject prefab, PoolConfig config, Transform root)
			{
				this.prefab = prefab;
				this.config = config;
				this.root = root;

				for (var i = 0; i < config.InitialSize; i++)
				{
					free.Push(Create());
				}
			}

			public int Count
			{
				get { return all.Count; }
			}

			public int FreeCount
			{
				get { return free.Count; }
			}

			private int Limit
			{
				get { return config.Behavior == PoolBehaviorType.AutoGrow ? config.MaxSize : config.InitialSize; }
			}

			private GameObject Create()
			{
				var go = Object.Instantiate(prefab);
				go.name = prefab.name;
				go.SetActive(false);
				go.transform.SetParent(root, false);
				all.Add(go);
				return go;
			}

			/// <summary>A free instance, active, or null when the pool is exhausted.</summary>
			public GameObject Request()
			{
				all.RemoveAll(go => go == null);

				GameObject instance = null;
				while (free.Count > 0 && instance == null)
				{
					instance = free.Pop();
				}

				if (instance == null)
				{
					if (Limit >= 0 && all.Count >= Limit)
					{
						PSLog.W(CommonLogCategories.GameObjectPool)(PSLog.Format(CommonLogCategories.GameObjectPool, "Pool of {0} is exhausted ({1} instances)", prefab.name, all.Count));
						return null;
					}

					instance = Create();
				}

				instance.SetActive(true);
				foreach (var pooled in instance.GetComponents<IPooledGameObject>())
				{
					pooled.OnRequested();
				}

				return instance;
			}

			/// <summary>Takes an instance back: it is deactivated and kept under the pool.</summary>
			public void Return(GameObject instance)
			{
				if (instance == null || !all.Contains(instance) || free.Contains(instance))
				{
					return;
				}

				foreach (var pooled in instance.GetComponents<IPooledGameObject>())
				{
					pooled.OnReturned();
				}

				instance.SetActive(false);
				instance.transform.SetParent(root, false);
				free.Push(instance);
			}
		}

		private readonly Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();

		/// <summary>The pool of the prefab, made with the config the first time.</summary>
		public Pool InitPool(GameObject prefab, PoolConfig config)
		{
			Pool pool;
			if (!pools.TryGetValue(prefab, out pool))
			{
				var root = CreateChildGameObject(prefab.name);
				root.transform.SetParent(transform, false);
				pool = new Pool(prefab, config, root.transform);
				pools[prefab] = pool;
			}

			return pool;
		}
	}
}
