using System;
using System.Collections.Generic;

namespace TaldaRio
{
	// Keeps up to Size released objects for reuse; makes new ones with the factory when empty.
	public class ObjectCachePool<T> where T : class
	{
		readonly Stack<T> cache = new Stack<T>();
		readonly Func<T> factory;
		readonly int size;

		public ObjectCachePool(int size, Func<T> factory)
		{
			this.size = size;
			this.factory = factory;
		}

		public T GetInstance()
		{
			lock (cache)
			{
				if (cache.Count > 0)
					return cache.Pop();
			}
			return factory();
		}

		public void Release(T obj)
		{
			if (obj == null)
				return;
			lock (cache)
			{
				if (cache.Count < size)
					cache.Push(obj);
			}
		}
	}
}
