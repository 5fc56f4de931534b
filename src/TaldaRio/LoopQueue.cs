using System.Collections.Generic;

namespace TaldaRio
{
	// Cycles over its items: Next() returns them in order and starts again after the last.
	public class LoopQueue<T>
	{
		readonly List<T> items;
		int index;

		public LoopQueue(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
		}

		public static LoopQueue<T> FromArray(T[] array)
		{
			return new LoopQueue<T>(array ?? new T[0]);
		}

		public int Count { get { return items.Count; } }

		public T Next()
		{
			if (items.Count == 0)
				return default(T);
			T item = items[index];
			index = (index + 1) % items.Count;
			return item;
		}
	}
}
