/*
 * Continuation-passing helpers for chaining callback-based steps. A ContT<T> is a function that,
 * given a callback, eventually calls it with a T. Pure, MapCont and BindCont compose such steps,
 * and While and ForEach build loops that continue while each step yields true. Nothing runs until
 * a final callback is supplied, for example by Run.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;

namespace TaldaRio {
	public static class Cont {
		public delegate void ContT<T> (Action<T> k);

		public static ContT<Unit> From (Action<Action> withCallback) {
			return (k) => withCallback (() => k (Unit.U));
		}

		public static void Run (this ContT<Unit> cont) {
			cont ((_) => { });
		}

		public static ContT<U> MapCont<T, U> (this ContT<T> cont, Func<T, U> f) {
			return (k) => cont ((t) => { U u = f (t); k (u); });
		}

		public static ContT<Unit> MapCont<T> (this ContT<T> cont, Action<T> f) {
			return cont.MapCont<T, Unit> ((t) => { f (t); return Unit.U; });
		}

		public static ContT<T> Pure<T> (T t) {
			return (k) => k (t);
		}

		public static ContT<U> BindCont<T, U> (this ContT<T> cont, Func<T, ContT<U>> f) {
			return (k) => cont ((t) => {
				ContT<U> m = f (t);
				// this time Continuation is just passed along
				m (k);
			});
		}

		public static ContT<Unit> For (int begin, int end, Func<int, ContT<bool>> iter) {
			return ForEach (begin.Range (end), iter);
		}

		public static ContT<Unit> ForEach<T> (IEnumerable<T> xs, Func<T, ContT<bool>> iter) {
			return ForEach (xs, (_, t) => iter (t));
		}

		/// <summary>
		/// Advances the enumerator after a step only if that step returned true, and an empty
		/// sequence completes at once. The enumerator and the index are captured, so the returned
		/// continuation must be run only once.
		/// </summary>
		public static ContT<Unit> ForEach<T> (IEnumerable<T> xs, Func<int, T, ContT<bool>> iter) {
			var e = xs.GetEnumerator ();
			if (!e.MoveNext ())
				return Cont.Pure (Unit.U);
			int i = 0;
			return Cont.While ( () => iter (i++, e.Current).MapCont ( next => next && e.MoveNext () ) );
		}

		/// <summary>
		/// Loops by recursion: each true result runs a fresh While, and the first false result
		/// completes with Unit.
		/// </summary>
		public static ContT<Unit> While (Func<ContT<bool>> iter) {
			// evaluate the condition
			return iter ().BindCont ((bool next) =>
				// the condition evaluates to true: while's body and return the continuation
				// the condition evaluates to false: done, just return Unit
				  !next ? Cont.Pure (Unit.U) : While (iter));
		}
	}
}
