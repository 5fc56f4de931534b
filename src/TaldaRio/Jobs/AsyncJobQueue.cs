/*
 * Runs jobs one at a time, each on a thread-pool thread through the delegate's BeginInvoke.
 * Enqueue starts a job at once when the queue is idle and otherwise holds it, and each job's
 * completion callback starts the next held job or clears the busy flag. The busy flag lives in a
 * static map keyed by the Queue instance, so wrappers built over one shared queue also share its
 * ordering.
 */
using System;
using System.Collections.Generic;

namespace TaldaRio.Jobs
{
	/// <summary>
	/// Async job queue allows defining a order of job dispatching. 
	/// Have no effect if dispatched tasks itself are sychronised with Unity's scene update.
	/// </summary>
	public class AsyncJobQueue {

		private static readonly Dictionary<Queue<IAsyncJob>, bool> activeQueues = new Dictionary<Queue<IAsyncJob>, bool>();
	
		private readonly Queue<IAsyncJob> queue;

		public AsyncJobQueue (Queue<IAsyncJob> q = null)
		{
			queue = q ?? new Queue<IAsyncJob>();
		}

		/// <summary>
		/// Adds a false entry on first access, so a new queue reads as idle.
		/// </summary>
		private bool Busy
		{
			get { 
				if (!activeQueues.ContainsKey(queue)) {
					activeQueues.Add(queue, false);
				}

				return activeQueues[queue];
			}

			set { 
				if (!activeQueues.ContainsKey(queue)) {
					activeQueues.Add(queue, false);
				}

				activeQueues[queue] = value; 
			}
		}

		public void Enqueue (AsyncJobDelegate taskDlgt) {
			Enqueue(new AsyncJobInner(taskDlgt));
		}
	
		public void Enqueue (IAsyncJob task) {

			lock(queue) {
				if (Busy) {
					queue.Enqueue(task);
				}
				else {
					Busy = true;
					TriggerTask(task);
				}
			}
		}
	
		private void TriggerTask (IAsyncJob task) {

			var dispatch = new AsyncJobDelegate(task.Run);
			dispatch.BeginInvoke(TaskCallback, dispatch);
		}
	
		/// <summary>
		/// The finally block hands off to the next job even when a job throws, so one failure
		/// cannot leave the queue busy forever.
		/// </summary>
		private void TaskCallback (IAsyncResult ar) {
			try {
				var dlgt = ar.AsyncState as AsyncJobDelegate;
				dlgt.EndInvoke (ar);
			} catch (Exception e) {
				PSLog.E (CommonLogCategories.Core).Invoke (PSLog.Format (CommonLogCategories.Core, "Error detected in job queue {0}: {1}", this, e));
			} finally {
				NextTask ();
			}
		}
	
		private void NextTask () {
			IAsyncJob task = null;

			lock(queue) {
				if (queue.Count > 0) {
					task = queue.Dequeue();
				} else {
					Busy = false;
				}
			}
		
			if (task != null) {
				TriggerTask(task);
			}
		}

		/// <summary>
		/// Drops only pending jobs; a running job is not stopped, and its callback then finds the
		/// queue empty.
		/// </summary>
		public void CancelJobs()
		{
			lock(queue) {
				queue.Clear();
				Busy = false;
			}
		}

		private class AsyncJobInner : IAsyncJob {
			private readonly AsyncJobDelegate dlgt;

			public AsyncJobInner (AsyncJobDelegate dlgt) {
				this.dlgt = dlgt;
			}


			public void Run ()
			{
				dlgt.Invoke();
			}
		}

	}
}
