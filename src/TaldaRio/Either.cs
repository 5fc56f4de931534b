/*
 * Holds one of two values, tagged by isLeft; the two factory methods are the only way to build
 * one, and Match runs only the handler for the held side.
 */
using System;

namespace TaldaRio
{
	public class Either<L, R>
	{
		readonly bool isLeft;
		readonly L left;
		readonly R right;

		Either(bool isLeft, L left, R right)
		{
			this.isLeft = isLeft;
			this.left = left;
			this.right = right;
		}

		public static Either<L, R> Left(L value)
		{
			return new Either<L, R>(true, value, default(R));
		}

		public static Either<L, R> Right(R value)
		{
			return new Either<L, R>(false, default(L), value);
		}

		public void Match(Action<L> onLeft, Action<R> onRight)
		{
			if (isLeft)
				onLeft(left);
			else
				onRight(right);
		}

		public TR Match<TR>(Func<L, TR> onLeft, Func<R, TR> onRight)
		{
			return isLeft ? onLeft(left) : onRight(right);
		}
	}
}
