/*
 * Lazily yields head, then each item of tail, as one sequence.
 */
using System.Collections.Generic;

namespace TaldaRio
{
	public static class EnumerableUtils
	{
		public static IEnumerable<T> Cons<T>(T head, IEnumerable<T> tail)
		{
			yield return head;
			foreach (var item in tail)
				yield return item;
		}
	}
}
