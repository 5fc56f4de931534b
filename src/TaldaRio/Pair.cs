/*
 * A mutable two-value holder with value equality: pairs are equal when both members match by
 * object.Equals, and the hash XORs both members' hashes, a null member counting as 0.
 */
namespace TaldaRio
{
	public class Pair<T1, T2>
	{
		public T1 First;
		public T2 Second;

		public Pair(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}

		public override bool Equals(object obj)
		{
			var other = obj as Pair<T1, T2>;
			return other != null && Equals(First, other.First) && Equals(Second, other.Second);
		}

		public override int GetHashCode()
		{
			return (First == null ? 0 : First.GetHashCode()) ^ (Second == null ? 0 : Second.GetHashCode());
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", First, Second);
		}
	}
}
