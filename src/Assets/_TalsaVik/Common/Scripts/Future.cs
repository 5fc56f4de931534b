/*
 * Tracks one asynchronously loaded Unity object: a new or reset instance is Pending, a loader
 * calls SetProcessing while it works, and SetValue stores the result and marks it Ready. Nothing
 * enforces that order, so callers poll the Is checks.
 */
using System;
using UnityEngine;

namespace TaldaRio
{
    /// <summary>
    /// Container for some asyncronous loaded contents
    /// </summary>
    public class Future<T> where T : UnityEngine.Object
    {
        private enum FutureState { Pending, Processing, Ready };
        private FutureState state;

        public Future()
        {
            state = FutureState.Pending;
        }

        public T Value { get; private set; }

        public bool IsPending()
        {
            return state == FutureState.Pending;
        }

        public bool IsProcessing()
        {
            return state == FutureState.Processing;
        }

        public bool IsReady()
        {
            return state == FutureState.Ready;
        }

        public void Reset()
        {
            // Value is cleared before returning to Pending, so a reused future never exposes the
            // previous load's object.
            Value = null;
            state = FutureState.Pending;
        }

        public void SetProcessing()
        {
            state = FutureState.Processing;
        }

        public void SetValue(T value)
        {
            Value = value;
            state = FutureState.Ready;
        }
    }
}
