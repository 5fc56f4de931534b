using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio.Jobs
{
    /// <summary>
    /// Job queue that uses coroutines.
    /// <seealso cref="MonoBehaviour"/>
    /// </summary>
    public class CoroutineJobQueue
    {
        private MonoBehaviour owner;
        private Queue<IEnumerator> jobQueue = new Queue<IEnumerator>();

        private Coroutine currentCoroutine;
        private bool run = false;

        public CoroutineJobQueue(MonoBehaviour owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Snapshot of the currently queued jobs
        /// </summary>
        public IEnumerator[] Jobs
        {
            // This is a copy, so changing the array does not change the queue; index 0 is the next
            // job to run.
            get { return jobQueue.ToArray(); }
        }

        /// <summary>
        /// Starts the job queue.
        /// </summary>
        public void Start()
        {
            run = true;

            currentCoroutine = owner.StartCoroutine(Process());
        }

        /// <summary>
        /// Stops the job queue if it is running.
        /// It will also empty any queued jobs.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (owner != null && currentCoroutine != null)
                {
                    owner.StopCoroutine(currentCoroutine);
                }
                currentCoroutine = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // These run even if StopCoroutine throws, so the queue always ends up stopped and
                // empty.
                this.run = false;
                currentCoroutine = null;
                jobQueue.Clear();
            }
        }

        /// <summary>
        /// Enqueues a single coroutine job.
        /// </summary>
        /// <param name="job">The coroutine job to queue</param>
        public void EnqueueJob(IEnumerator job)
        {
            jobQueue.Enqueue(job);
        }

        /// <summary>
        /// Enqueues a group of coroutine jobs.
        /// </summary>
        /// <param name="job">The coroutine jobs to queue</param>
        public void EnqueueJobs(IEnumerable<IEnumerator> jobs)
        {
            foreach (IEnumerator job in jobs)
            {
                EnqueueJob(job);
            }
        }

        /// <summary>
        /// Queues a wait for N seconds.
        /// </summary>
        /// <param name="time">Time to wait</param>
        public void EnqueueWait(float time)
        {
            jobQueue.Enqueue(Wait(time));
        }

        private IEnumerator Wait(float time)
        {
            yield return new WaitForSeconds(time);
        }

        private IEnumerator Process()
        {
            // The run flag is only checked between jobs, so clearing it does not interrupt a job
            // that is already running.
            while (run)
            {
                if (jobQueue.Count > 0)
                {
                    // Yielding the started coroutine suspends this loop until that job finishes,
                    // so jobs run one at a time in the order they were queued.
                    yield return owner.StartCoroutine(jobQueue.Dequeue());
                }
                else
                {
                    // With nothing queued, the loop waits one frame before checking again instead
                    // of spinning within a frame.
                    yield return null;
                }
            }
        }
    }
}
