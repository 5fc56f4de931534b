using System;
using UnityEngine;

namespace TaldaRio.Jobs
{
    /// <summary>
    /// Requires N knocks before it opens.
    /// </summary>
    /// <example>For use with actions that rely on pings in, like for instance a multi service startup</example>
    public class MultiGate
    {
        /// <summary>
        /// Minimum number of knocks required before the gate is opened
        /// </summary>
        public int RequiresKnocks { get; private set; }

        /// <summary>
        /// The amount of knocks the gate has gotten (Note: this resets when the gate is opened).
        /// </summary>
        public int Knocks { get; private set; }

        /// <summary>
        /// Is the gate is open
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return Knocks == RequiresKnocks;
            }
        }

        private Action onOpen;
        private Action onClose;

        /// <summary>
        /// Construct MultiGate
        /// </summary>
        /// <param name="requiresKnocks">Minimum number of knocks required before the gate is opened</param>
        /// <param name="onOpen">Delegate for when the gate is opened</param>
        /// <param name="onClose">Delegate for when the gate is closed.</param>
        public MultiGate(int requiresKnocks = 1, Action onOpen = null, Action onClose = null)
        {
            // A value of 0 or less becomes 1, so a new gate always starts closed.
            this.RequiresKnocks = Math.Max(1, requiresKnocks);
            this.onOpen = onOpen;
            this.onClose = onClose;
            Knocks = 0;
        }

        /// <summary>
        /// Check gate on open on the main thread after the defined wait time
        /// </summary>
        /// <param name="result">Called if <see cref="waitTime"/> is greater then 0.0f</param>
        /// <param name="waitTime">Amount of time after the main thread task to get the result</param>
        public void CheckIfOpen(Action<bool> result, float waitTime)
        {
            if (waitTime > 0.0f && result != null)
            {
                // IsOpen is read when the queued action runs, not when this call is made.
                TaskRunner.QueueOnMainThread(() => result(IsOpen), waitTime);
            }
        }

        /// <summary>
        /// Adds a knock to the gate.
        /// </summary>
        /// <returns>Is the gate open</returns>
        public bool Knock()
        {
            if (!IsOpen)
            {
                // The clamp keeps Knocks at or below RequiresKnocks, which is what lets IsOpen
                // test for equality. With 3 required knocks, the third Knock returns true and
                // fires onOpen. Any further knocks skip this block, so onOpen fires only once
                // until Close.
                Knocks = Mathf.Clamp(Knocks + 1, 0, RequiresKnocks);

                if (onOpen != null && IsOpen)
                {
                    onOpen();
                }
            }
            return IsOpen;
        }

        /// <summary>
        /// Closes the gate.  (Resets knocks to 0)
        /// </summary>
        public void Close()
        {
            // onClose still fires when the gate was already closed.
            Knocks = 0;

            if (onClose != null)
            {
                onClose();
            }
        }
    }
}
