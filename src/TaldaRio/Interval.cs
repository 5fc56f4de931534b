/*
 * A range over comparable value types where each end can be open or closed, with tests against
 * each end and bracket notation for printing. IntervalFactory builds one with both ends closed
 * unless told otherwise.
 */
using System;

namespace TaldaRio
{
    public struct Interval<T> where T : struct, IComparable
    {
        private readonly T min;
        private readonly T max;

        private readonly IntervalBounds minBound;
        private readonly IntervalBounds maxBound;
        
        public Interval(T min, T max, IntervalBounds minBound, IntervalBounds maxBound)
        {
            DebugUtils.Assert(min.CompareTo(max) <= 0, "Interval max needs to conform to min <= max");
            this.min = min;
            this.max = max;
            this.minBound = minBound;
            this.maxBound = maxBound;
        }
        
        public T Min { get { return min; } }

        public T Max { get { return max; } }

        public IntervalBounds MinBound { get { return minBound; } }

        public IntervalBounds MaxBound { get { return maxBound; } }

        /// <summary>
        /// Both ends must pass. For example, Build(1, 5, Closed, Open) contains 1 and 4 but not 5,
        /// and prints as [1..5).
        /// </summary>
        public bool Contains(T value)
        {
            return ContainsMin(value) && ContainsMax(value);
        }

        public bool ContainsMin(T value)
        {
            // An open lower end excludes min itself: for (1..5], ContainsMin(1) is false and
            // ContainsMin(2) is true.
            return minBound == IntervalBounds.Open ? min.CompareTo(value) < 0 : min.CompareTo(value) <= 0;
        }

        public bool ContainsMax(T value)
        {
            return maxBound == IntervalBounds.Open ? max.CompareTo(value) > 0 : max.CompareTo(value) >= 0;
        }

        public override string ToString()
        {
            return string.Format("{0}{1}..{2}{3}", minBound == IntervalBounds.Open ? "(" : "[", min, max, maxBound == IntervalBounds.Open ? ")" : "]");
        }
    }
    
    public static class IntervalFactory
    {
        public static Interval<T> Build<T>(T min, T max, IntervalBounds minBound = IntervalBounds.Closed, IntervalBounds maxBound = IntervalBounds.Closed) where T : struct, IComparable
        {
            return new Interval<T>(min, max, minBound, maxBound);
        }
    }
}
