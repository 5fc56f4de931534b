/*
 * Holds three immutable values, with value equality that compares each element by Equals, so a
 * Tuple3 can serve as a key in hashed collections.
 */
using UnityEngine;

namespace TaldaRio{public class Tuple3<T1, T2, T3>
 {
	public readonly T1 First;
	public readonly T2 Second;
	public readonly T3 Third;
 
    public Tuple3(T1 first, T2 second, T3 third)
    {
        First = first;
        Second = second;
        Third = third;
    }

    public override bool Equals(object obj)
    {
        // The "as" cast yields null for a different type, which makes Equals return false.
        Tuple3<T1, T2, T3> item = obj as Tuple3<T1, T2, T3>;
        return (item != null) && First.Equals(item.First) && Second.Equals(item.Second) && Third.Equals(item.Third);
    }

    public override int GetHashCode()
    {
        // Because the hash is a sum, swapping equal-typed values between positions gives the same
        // hash.
        return First.GetHashCode() + Second.GetHashCode() + Third.GetHashCode();
    }
 }
}
