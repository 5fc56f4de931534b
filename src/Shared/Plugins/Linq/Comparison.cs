/*
 * Wraps a sign-style comparison result so that orderings can be tested, negated and chained.
 * Because the type defines true, false and |, `a || b` returns a when it is non-equal and
 * evaluates b only when a is equal, which gives lexicographic ordering.
 */
using System;

namespace TaldaRio {
	public struct Comparison {
		public readonly int Ord;
		public Comparison (int ord) { Ord = ord; }
		public bool IsLT () { return Ord < 0; }
		public bool IsLE () { return Ord <= 0; }
		public bool IsEQ () { return Ord == 0; }
		public bool IsGE () { return Ord >= 0; }
		public bool IsGT () { return Ord > 0; }

		public static Comparison operator~ (Comparison cmp) { return new Comparison (-cmp.Ord); }
		/// <summary>
		/// Example: Of(1,1) | Of(2,5) is equal on the first key, so the result is the second
		/// comparison, with a negative Ord.
		/// </summary>
		public static Comparison operator| (Comparison cmp1, Comparison cmp2) { return cmp1.Ord == 0 ? cmp2 : cmp1; }
		public static bool operator true (Comparison cmp) { return cmp.Ord != 0; }
		public static bool operator false (Comparison cmp) { return cmp.Ord == 0; }

		public static Comparison Of<T> (T a, T b) where T : IComparable<T> { return new Comparison (a.CompareTo (b)); }
		public static Func<T, T, Comparison> On<T, TKey> (Func<T, TKey> key) where TKey : IComparable<TKey> {
			return (x, y) => Comparison.Of (key (x), key (y));
		}
	}
}
