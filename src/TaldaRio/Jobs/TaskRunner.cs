/*
 * Runs queued actions on the main thread during Update, whether they were queued from the main
 * thread or another thread. Immediate actions go into a locked queue that is drained first under a
 * time budget. Delayed actions go into a locked list with a due time based on Time.time, and each
 * runs once that time has passed. The named overload drops a request while an item with the same
 * name is still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;

namespace TaldaRio.Jobs
{
    [ExecuteInEditMode]
    public class TaskRunner : Singleton<TaskRunner, SingletonFeaturesUpdate>
    {
        /// <summary>
        /// Budget in seconds of real time for the immediate queue on each pass. It is checked only
        /// after an action has run, so at least one action always runs and a slow action can
        /// overrun it.
        /// </summary>
        public const float QUEUE_PROCESS_TIME = 0.1f;

        private Queue<Action> _actions = new Queue<Action>();

        private List<DelayedQueueItem> _delayed = new List<DelayedQueueItem>();

        /// <summary>
        /// A reused buffer, so due items can be gathered under the lock and run outside it without
        /// allocating each frame. Gathering stops at 999 entries, and the rest wait for a later
        /// pass.
        /// </summary>
        private DelayedQueueItem[] toBeDelayed = new DelayedQueueItem[1000];

        public class DelayedQueueItem
        {
            public float time;
            public Action action;
            public string name;
        }

        public static void QueueOnMainThread(Action action, float time, string name)
        {
            lock (TaskRunner.Instance._delayed)
            {
                if (TaskRunner.Instance._delayed.Any(d => d.name == name))
                    return;
                // A time of 0 is stored as 0, so the item is due on the first pass after Time.time
                // rises above 0. Otherwise a delay of 2 at Time.time 10 gives a due time of 12.
                // Unnamed items carry a null name, so passing a null name here returns early
                // whenever any unnamed delayed item is pending.
                TaskRunner.Instance._delayed.Add(new DelayedQueueItem() { time = time != 0 ? Time.time + time : 0, action = action, name = name });
            }
        }

        public static void QueueOnMainThread(Action action, string name)
        {
            QueueOnMainThread(action, 0, name);
        }

        public static void QueueOnMainThread(Action action, float time)
        {
            // A zero delay skips the delayed list and goes to the immediate queue, which runs
            // before delayed items in the same pass.
            if (time != 0)
            {
                lock (TaskRunner.Instance._delayed)
                {
                    TaskRunner.Instance._delayed.Add(new DelayedQueueItem() { time = Time.time + time, action = action });
                }
            }
            else
            {
                lock (TaskRunner.Instance._actions)
                {
                    TaskRunner.Instance._actions.Enqueue(action);
                }
            }
        }

        public static void QueueOnMainThread(Action action)
        {
            lock (TaskRunner.Instance._actions)
            {
                TaskRunner.Instance._actions.Enqueue(action);
            }
        }

        public static void RunAsync(System.Action a)
        {
            // When no instance exists, the action is dropped without running.
            if (Instance != null)
            {
                TaskHelpers.RunAsync(a);
            }
        }

        /// <summary>
        /// Runs during the update loop - runs on the main thread
        /// </summary>
        public void Update()
        {
            try
            {
                var timer = 0f;
                var start = Time.realtimeSinceStartup;
                lock (_actions)
                {
                    while (_actions.Count > 0)
                    {
                        if (timer > QUEUE_PROCESS_TIME)
                        {
                            PSLog.D(CommonLogCategories.Core).Invoke(PSLog.Format(CommonLogCategories.Core, "TaskRunner exceeded processing time limit: {0} > {1} ", timer, QUEUE_PROCESS_TIME));
                            // Returning here also skips the delayed pass for this frame, and the
                            // remaining immediate actions stay queued.
                            return;//go to next frame
                        }
                        var action = _actions.Dequeue();
                        // An exception here escapes to the outer catch, so the dequeued action is
                        // lost and the rest of this pass is skipped.
                        action();
                        timer = Time.realtimeSinceStartup - start;
                    }
                }

                var toBeDelayedIndex = 0;
                lock (_delayed)
                {
                    for (var index = 0; index < _delayed.Count; index++)
                    {
                        var delayedAction = _delayed[index];
                        if (delayedAction.time < Time.time)
                        {
                            toBeDelayed[toBeDelayedIndex++] = delayedAction;
                            if (toBeDelayedIndex == 999)
                            {
                                break;
                            }
                        }
                    }
                }
                for (var index = 0; index < toBeDelayedIndex; index++)
                {
                    var delayedAction = toBeDelayed[index];
                    lock (_delayed)
                    {
                        // The item is removed before it is invoked, so a throwing action is not
                        // retried. Items the action adds are not picked up until the next pass.
                        _delayed.Remove(delayedAction);
                    }
                    try
                    {
                        delayedAction.action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Delayed Exception:" + e);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("TaskRunner Error " + e);
            }
        }
        public override void HandleUpdate()
        {
            this.Update();
        }
        public void HandleEditorUpdate()
        {
            this.Update();
        }
        public override int GetUpdateOrder()
        {
            return 0;
        }
        public override bool CanUpdate()
        {
            return true;
        }
    }
}
