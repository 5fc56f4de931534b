/*
 * Generic overloads chosen by argument count let the type arguments be inferred, so callers get a
 * Tuple3 or a Pair without writing the types.
 */
using UnityEngine;
using TaldaRio;

public static class TupleFactory
{
	public static Tuple3<T1, T2, T3> Create<T1, T2, T3>(T1 a, T2 b, T3 c) { return new Tuple3<T1, T2, T3>(a, b, c); }
	public static Pair<T1, T2> Create<T1, T2>(T1 a, T2 b) { return new Pair<T1, T2>(a, b); }
}
