/*
 * Wraps a Queue<T> and trims it from the front after each Enqueue. Iteration therefore runs oldest
 * to newest over the newest Size items.
 */
using System.Collections;
using System.Collections.Generic;

namespace TaldaRio
{
	// Queue holding at most Size items: enqueuing beyond that drops the oldest.
	public class FixedSizedQueue<T> : IEnumerable<T>
	{
		readonly Queue<T> queue = new Queue<T>();

		public int Size { get; private set; }

		public FixedSizedQueue(int size)
		{
			Size = size;
		}

		public int Count { get { return queue.Count; } }

		public void Enqueue(T item)
		{
			queue.Enqueue(item);
			// With Size 0, the item just added is dropped again at once, leaving the queue empty.
			while (queue.Count > Size)
				queue.Dequeue();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return queue.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
