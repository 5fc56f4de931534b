/*
 * Walks a collection one element at a time, where each step may finish later. The action receives
 * the element and a callback, and the next element starts only when that callback runs.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio.Jobs
{
    public static class AsyncForeachRunner<T>
    {
        public static void ForEach<T0>(IEnumerable<T0> collection, Action<T0, Action<bool>> action, Action onFinished)
        {
            var iterator = collection.GetEnumerator();
            StartRecursiveAction(iterator, action, onFinished);
        }

        private static void StartRecursiveAction<T0>(IEnumerator<T0> iterator, Action<T0, Action<bool>> action, Action onFinished)
        {
            if (!iterator.MoveNext())
            {
                onFinished();
                return;
            }

            // Passing true moves to the next element; passing false stops the walk, and onFinished
            // runs instead.
            action(iterator.Current, processNext =>
            {
                if (processNext)
                {
                    StartRecursiveAction(iterator, action, onFinished);
                }
                else
                {
                    onFinished();
                }
            });
        }
    }
}
